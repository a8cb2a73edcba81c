/*
 * Converts one thermal image, named by the first argument and read from the InfraRedImages folder,
 * into a CSV of temperatures, one line per pixel row. Marker files are written before and after
 * the conversion.
 */
using System;
using System.Windows.Forms;
using Flir.Atlas.Image;
using System.IO;


namespace Save2CSV
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
          //ImageFileName
            string name = string.Empty;
            // With no argument this throws before any file is written.
            name = args[0];
          
          //csvfile .JPG=>.csv
            string csvname = string.Empty;
            // For example "img1.jpg" becomes "img1.csv".
            csvname = Path.ChangeExtension(name, "csv");
          
          //Start!
            System.IO.File.WriteAllText(@".\lib\Exe\start.txt", "Start!");
            


            ThermalImageFile tFile = new ThermalImageFile(@".\InfraRedImages\" + name);
            
            StreamWriter csvWriter = new StreamWriter(@".\lib\Thermal_CSV\"+csvname);    

            //raw2temp
            
            double[,] Signals = tFile.ImageProcessing.GetPixelsArray();

            for (int h = 0; h < tFile.Height; h++)
            {
                string TemperatureRow = string.Empty;//create a variable for eaxh row

                //start colum
                for (int w = 0; w < tFile.Width; w++)
                {
                    int rawvalue = (int)Signals[h, w];
                    double temp = tFile.GetValueFromSignal(rawvalue);
                    // Invariant formatting keeps a dot decimal separator, so commas only split
                    // values; 23.456 becomes "23.46," and each row ends with a comma.
                    TemperatureRow = TemperatureRow + FormattableString.Invariant($"{temp:0.00}") + ",";
                }
                csvWriter.WriteLine(TemperatureRow);
            }
          
            //close file
            csvWriter.Flush();
            csvWriter.Close();

            tFile.Dispose();

        System.IO.File.WriteAllText(@".\lib\Exe\finish.txt", "Finish!");
        }
    }
}
