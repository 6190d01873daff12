// Stand-in for the Modul B board: a plain console program, not the board. It answers the frames
// that Modul_B_WPF writes over a serial port, so the program can be run without the board.
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace ModulB
{
    class Program
    {
        /// <summary>
        /// Level on each channel's input, index 0 to 15; true means high. All start low and are
        /// toggled by typing the channel number on the console.
        /// </summary>
        static bool[] eingang = new bool[16];

        static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Aufruf: ModulB <Schnittstelle>, z. B. ModulB COM11");
                return;
            }
            // 9600 baud, the same as the program's setting.
            SerialPort serialPort = new SerialPort(args[0], 9600);
            serialPort.Open();
            new Thread(() => Antworten(serialPort)) { IsBackground = true }.Start();
            Console.WriteLine("Modul B an " + args[0] + ": Kanalnummer 0 bis 15 und Enter schaltet den Eingang um.");

            // Runs until the console input ends.
            string zeile;
            while ((zeile = Console.ReadLine()) != null)
            {
                if (int.TryParse(zeile.Trim(), out int kanal) && kanal >= 0 && kanal < 16)
                    lock (eingang)
                    {
                        eingang[kanal] = !eingang[kanal];
                        Console.WriteLine("Eingang " + kanal + ": " + (eingang[kanal] ? "H" : "L"));
                    }
                else
                    Console.WriteLine("Keine Kanalnummer von 0 bis 15: " + zeile);
            }
        }

        /// <summary>
        /// Reads the 33-character frames (16 mode characters E/A, '-', 16 level characters H/L) and
        /// answers each with 16 characters, channel 0 first: an output reads the level the frame
        /// drives, an input the level in eingang.
        /// </summary>
        static void Antworten(SerialPort serialPort)
        {
            StringBuilder puffer = new StringBuilder();
            char[] gelesen = new char[64];
            string letzterFrame = null;
            while (true)
            {
                puffer.Append(gelesen, 0, serialPort.Read(gelesen, 0, gelesen.Length));
                while (puffer.Length >= 33)
                {
                    // A character that doesn't start a frame, such as the '\0' of the program's
                    // first write, is dropped until a '-' stands at index 16.
                    if (puffer[16] != '-')
                    {
                        puffer.Remove(0, 1);
                        continue;
                    }
                    string frame = puffer.ToString(0, 33);
                    puffer.Remove(0, 33);
                    if (frame != letzterFrame)
                        Console.WriteLine(frame);
                    letzterFrame = frame;

                    char[] antwort = new char[16];
                    lock (eingang)
                        for (int i = 0; i < 16; i++)
                            antwort[i] = (frame[i] == 'E' ? eingang[i] : frame[17 + i] == 'H') ? 'H' : 'L';
                    serialPort.Write(antwort, 0, 16);
                }
            }
        }
    }
}
