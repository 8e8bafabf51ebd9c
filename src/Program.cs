/*
 * Turns folders of BMP frames into looping animated GIFs from the command line. An argument of the
 * form "dir-<path>" encodes every .bmp in that path into Created.gif there. Otherwise the second
 * argument "<first>-<last>" walks the folders Records<first> through Records<last> beside the
 * executable, and writes <i>.gif into each. Both modes follow the same pipeline: they list the
 * .bmp files sorted by creation time and start an AnimatedGifEncoder on the output path. They then
 * set the delay and repeat, load and add each frame, and call Finish.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;

using Gif.Components;
namespace Example
{
    class ExampleMain
    {
        [STAThread]
        static void Main(string[] args)
        {
            Console.WriteLine("\n");
            Console.WriteLine("\n");
            Console.Title = "Drabetro.example";
            Console.WriteLine(@"
                 ____  __.__                                     
                |    |/ _|  |   ____   ____   ____   ______ ______
                |      < |  |  /  _ \ /    \_/ __ \ /  ___//  ___/
                |    |  \|  |_(  <_> )   |  \  ___/ \___ \ \___ \ 
                |____|__ \____/\____/|___|  /\___  >____  >____  >
                        \/                \/     \/     \/     \/ 
                ");

            Console.WriteLine("\n");
            Console.WriteLine("\n");
            Console.WriteLine("\n");
            Console.WriteLine("\n");
            Console.BackgroundColor = ConsoleColor.DarkGreen;
            Console.ForegroundColor = ConsoleColor.Gray;
            Console.WriteLine("*********** NECKLACE OF FENROVEL ************");

            Console.WriteLine("\n");
            Console.WriteLine("\n");
            // With no arguments at all, only the usage message in the else branch runs.
            if (args.Length > 0)
            {
                //If directory param
                string[] argumentParts = args[0].Split(new char[] { '-' }, 2);
                // The split is limited to two parts, so "dir-C:\a-b" yields "dir" and "C:\a-b",
                // and hyphens inside the path survive.
                if (argumentParts[0] == "dir")//If dir parameter
                {
                    DirectoryGif(argumentParts[1]);
                    return;
                }

                // Only an unrecognised first argument reaches the range mode; its text is
                // otherwise ignored.
                Console.BackgroundColor = ConsoleColor.Black;
                Console.ForegroundColor = ConsoleColor.Yellow;

                Console.WriteLine("Generating Recorded gif Video \n");
                try
                {
                    // The range mode reads the second argument as "<first>-<last>"; with only one
                    // argument the index fails here and the catch below prints its message.
                    string[] pars = args[1].Split('-');
                    int firstRecord = Convert.ToInt32(pars[0]);

                    // The split "2-4" gives parts "2" and "4", so folders Records2, Records3 and
                    // Records4 are processed in turn. If first is greater than last, no folder is
                    // processed.
                    for (int i = firstRecord; i <= Convert.ToInt32(pars[1]); i++)
                    {


                        Console.WriteLine("");
                        Console.WriteLine("");

                        // The folder is resolved next to the running executable rather than the
                        // current working directory, for example <exeDir>/Records3.
                        String strPathDirectorio = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + Path.DirectorySeparatorChar + "Records" + i;
                        DirectoryInfo dir = new DirectoryInfo(strPathDirectorio);
                        
                        Console.WriteLine("Starting with " + strPathDirectorio + "\n");

                        // Frames are ordered by file creation time, not by name, so the GIF
                        // follows the order in which the images were written.
                        FileInfo[] bmpFiles = dir.GetFiles("*.bmp").OrderBy(p => p.CreationTime).ToArray();

                        Console.WriteLine("Getted " + bmpFiles.Length + "Frames \n\n");
                        int aux = 0;
                        string[] framePaths = new string[bmpFiles.Length];

                        foreach(FileInfo file in bmpFiles) {
                            
                            Console.WriteLine("Fetching " + dir.ToString() + Path.DirectorySeparatorChar + file.Name);
                            framePaths[aux] = dir.ToString() + Path.DirectorySeparatorChar + file.Name;

                            
                            aux++;
                        }
                        Console.WriteLine("\n\n Generating.. gif");
                        // Each record has its own try, so a failure in one folder prints its
                        // message and the loop moves on to the next record.
                        try
                        {
                            // The GIF is named after the record number inside its own folder, e.g.
                            // Records3/3.gif. The *.bmp filter keeps it from being read back as a
                            // frame.
                            string strPath = strPathDirectorio + Path.DirectorySeparatorChar + i + ".gif";
                            AnimatedGifEncoder encoder = new AnimatedGifEncoder();
                            // Start opens the output and must come before any AddFrame; Finish
                            // must come after the last one.
                            encoder.Start(strPath);
                            // The delay is set before any frame is added, so it applies to every
                            // frame. SetRepeat(0) makes the animation loop indefinitely.
                            encoder.SetDelay(500);     
                            
                            encoder.SetRepeat(0);

                            for (int i_item = 0; i_item < framePaths.Length; i_item++)
                            {
                                if (framePaths[i_item] != null)
                                {
                                    // Image.FromFile keeps the bitmap file locked until the image
                                    // is disposed. The using block releases each one right after
                                    // it is encoded, instead of holding every frame open.
                                    using (System.Drawing.Image frame = System.Drawing.Image.FromFile(framePaths[i_item]))
                                    {
                                        encoder.AddFrame(frame);
                                    }
                                }
                            }
                            
                            encoder.Finish();
                            Console.WriteLine("Created" +strPathDirectorio + Path.DirectorySeparatorChar +i + ".gif");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Inside catch");
                            Console.WriteLine(ex.Message);
                        }

                        Console.WriteLine("Following with the next");
                    }
                }
                catch (Exception ex)
                {
                    // Parse errors or a missing or malformed range end up here, which stops all
                    // remaining records.
                    Console.WriteLine(ex.Message);
                    Console.ReadKey();
                }
                Console.WriteLine("Finished, press a key to exit");
                Console.ReadKey();
            }
            else
            {
                Console.BackgroundColor = ConsoleColor.White;
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Bad use of the software, press a key to exit");
                Console.ReadKey();
            }
        }

        /// <summary>
        /// Runs the same single-folder pipeline as one iteration of the range loop. The folder is
        /// taken as given, and the output has the fixed name Created.gif.
        /// </summary>
        static void DirectoryGif(string directory)
        {
            Console.BackgroundColor = ConsoleColor.Black;
            Console.ForegroundColor = ConsoleColor.Yellow;

            Console.WriteLine("Generating Recorded gif Video \n");

            DirectoryInfo dir = new DirectoryInfo(directory);
                        
            Console.WriteLine("Starting with " + directory + "\n");

            // Sorting by creation time keeps the capture order regardless of file names.
            FileInfo[] bmpFiles = dir.GetFiles("*.bmp").OrderBy(p => p.CreationTime).ToArray();

            Console.WriteLine("Getted " + bmpFiles.Length + "Frames \n\n");
            int aux = 0;
            string[] framePaths = new string[bmpFiles.Length];

            foreach (FileInfo file in bmpFiles)
            {

                Console.WriteLine("Fetching " + dir.ToString() + Path.DirectorySeparatorChar + file.Name);
                framePaths[aux] = dir.ToString() + Path.DirectorySeparatorChar + file.Name;


                aux++;
            }
            Console.WriteLine("\n\n Generating.. gif");
            try
            {
                // The output goes into the input folder; its .gif extension keeps it out of the
                // *.bmp listing on later runs.
                string strPath = directory + Path.DirectorySeparatorChar + "Created.gif";
                AnimatedGifEncoder encoder = new AnimatedGifEncoder();
                encoder.Start(strPath);
                encoder.SetDelay(500);

                encoder.SetRepeat(0);

                for (int i_item = 0; i_item < framePaths.Length; i_item++)
                {
                    if (framePaths[i_item] != null)
                    {
                        // Disposing each frame after AddFrame releases the file lock that FromFile
                        // holds.
                        using (System.Drawing.Image frame = System.Drawing.Image.FromFile(framePaths[i_item]))
                        {
                            encoder.AddFrame(frame);
                        }
                    }
                }

                encoder.Finish();
                Console.WriteLine("Created" + directory + Path.DirectorySeparatorChar + "Created.gif");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Inside catch");
                Console.WriteLine(ex.Message);
            }

            // The pause keeps the console open so the result or error message can be read.
            Console.WriteLine("Press a key to exit");
            Console.ReadKey();

        }


    }
}
