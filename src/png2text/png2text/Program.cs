/*
 * Runs OCR over every PNG in a folder tree and appends each image's recognized text to one text
 * file. Main reads key=value arguments and lists the PNGs. For each image it creates a Tesseract
 * engine, wraps the text in tags built from the file name, appends that block to the output and
 * disposes the engine. With no arguments it prints usage and exits.
 */
using System;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Text;
using Tesseract;

namespace png2text
{
    class Program
    {
        static string[] GetPNGFilesFromFolder(string folderName)
        {
            // AllDirectories makes the search recursive, so PNGs in subfolders are included.
            return Directory.GetFiles(folderName, "*.png", SearchOption.AllDirectories);
        }

        static void Main(string[] args)
        {
            if(args == null || args.Any() == false)
            {
                Console.Clear();
                Console.WriteLine("");
                Console.WriteLine("PNG to Text Quick start");
                Console.WriteLine("-------------------------------------------------------------------------------------");
                Console.WriteLine("Example 1. png2txt.exe folder=\"C:\\Temp\\\"");
                Console.WriteLine("Example 2. png2txt.exe folder=\"C:\\Temp\\\" outputfile=\"C:\\Temp\\Collection\\myOCR.txt\"");
                Console.WriteLine("-------------------------------------------------------------------------------------");
                Console.WriteLine($"Copyright {DateTime.Today.ToString("yyyy")} Melveno Software Ontwikkeling");                
                return;
            }

            TesseractEngine engine = null;
            string folderName = "";
            string outputFilename = "";
            int countProcessedImages = 0;
            // Each argument splits at the first '=' only, so values may contain '='. A key without
            // '=' maps to null, and a repeated key keeps its first value.
            var arguments = args.Select(a => a.Split(new[] { '=' }, 2))
                .GroupBy(a => a[0], a =>
                {
                    if (a.Length != 2)
                        return null;
                    return a[1];
                }).ToDictionary(g => g.Key, g => g.FirstOrDefault());

            if(arguments.ContainsKey("folder"))
            {
                folderName = arguments["folder"];
            }

            if(arguments.ContainsKey("outputfile"))
            {
                outputFilename = arguments["outputfile"];
            }
            else
            {
                // With no folder argument, folderName is empty and this yields the bare name
                // pngtotxt.txt in the working directory.
                outputFilename = Path.Combine(folderName, "pngtotxt.txt");
            }

            // A missing or nonexistent folder skips all processing and ends without a message.
            if(Directory.Exists(folderName))
            {				
				string[] result = GetPNGFilesFromFolder(folderName);

				StringBuilder sb = new StringBuilder();
				foreach(string filename in result)
				{
					try
					{
						engine = new TesseractEngine(@"./tessdata", "eng", EngineMode.Default);			
						var fn = Path.GetFileNameWithoutExtension(filename);
						sb.AppendLine($"<png{fn}>");
						using (var image = new Bitmap(filename))
							sb.AppendLine( engine.Process(image, PageSegMode.Auto).GetText() );
						sb.AppendLine($"</png{fn}>");

						// Writing after each image keeps earlier results on disk if a later one
						// throws. Existing file content is kept, so reruns add to it.
						File.AppendAllText(outputFilename, sb.ToString());
					}
					finally
					{
						// This runs even when an image fails, so the count includes failed
						// attempts. Clearing sb stops a failed image's partial text from being
						// written with the next one.
						countProcessedImages++;
                        Console.WriteLine($"Processed image: {countProcessedImages}"); 
						sb.Clear();
						engine?.Dispose();
						engine = null;
					}
				}
                Console.WriteLine($"Total images processed: {countProcessedImages}");
                Console.WriteLine($"Press any key to continue");
                Console.ReadKey();
            }
        }
    }
}
