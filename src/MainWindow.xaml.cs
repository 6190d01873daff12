/*
 * Drives sixteen GPIO lines of a device on a serial port from a WPF window and shows each line's
 * level. Each pin has a check box, a toggle button and a text box: the button flips the pin's
 * entry in digitalOut, and the check box chooses whether the text box shows that level or the
 * level read back into digitalIn. A 100 ms DispatcherTimer, started only after the port opens,
 * writes the 33-character frame in cOut, parses whatever the port has buffered into digitalIn,
 * then calls Auswerten, which refreshes the controls and rebuilds cOut for the next tick.
 * Disconnecting or closing the window stops the timer and writes a fixed frame with every pin in
 * mode 'A' at level 'L' before the port is closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO.Ports;
using System.Windows.Threading;

namespace Modul_B_WPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// One port object is reused across every connect and disconnect; its name, baud rate and
        /// handshake lines are assigned in ButtonVerbinden_Click just before Open.
        /// </summary>
        SerialPort serialPort = new SerialPort();

        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so Timer_Tick and Auswerten can read controls
        /// and share the arrays below with the click handlers without locking.
        /// </summary>
        DispatcherTimer timer;        

        /// <summary>
        /// Per-pin mode indexed by GPIO number, true while that pin's check box is checked;
        /// Auswerten copies it from the check boxes on every call and encodes it as 'E' or 'A'.
        /// </summary>
        bool[] modus = new bool[16];
        /// <summary>
        /// Level set by each pin's toggle button; Auswerten encodes it as 'H' or 'L' at cOut[17 +
        /// pin], whatever the pin's mode.
        /// </summary>
        bool[] digitalOut = new bool[16];        
        /// <summary>
        /// Level parsed from the first 16 received characters, true only where the character is
        /// 'H'.
        /// </summary>
        bool[] digitalIn = new bool[16];

        /// <summary>
        /// Outgoing frame: Auswerten fills characters 0 to 32 and Timer_Tick sends exactly those
        /// 33, namely 16 mode characters, '-' at index 16, then 16 level characters at 17 to 32.
        /// </summary>
        char[] cOut = new char[33+3];
  

        /// <summary>
        /// Only builds the timer; it is started in ButtonVerbinden_Click after Open succeeds, so no
        /// tick touches the port before then.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            timer = new DispatcherTimer();            
            timer.Interval = TimeSpan.FromMilliseconds(100);
           
            timer.Tick += Timer_Tick;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            
            // BytesToRead is sampled before this tick's write, so the characters read below are
            // the ones that had arrived since the previous tick, not a reply to the frame written
            // now.
            int bytes = serialPort.BytesToRead;
            char[] receive = new char[bytes];

            if (serialPort.IsOpen)
            {
                // The full frame goes out on every tick even when nothing changed, so the device
                // receives the current state ten times a second.
                serialPort.Write(cOut, 0, 33);
                if (bytes > 0)
                {
                    // Read can return fewer characters than requested; any slot it leaves unfilled
                    // stays '\0' and parses as false below.
                    serialPort.Read(receive, 0, bytes);
                }
                
                // When fewer than 16 characters arrived, including none, indexing past the end of
                // receive throws and the catch swallows it: with 10 characters, digitalIn[0] to
                // [9] are updated and [10] to [15] keep their previous values. Characters past the
                // sixteenth are discarded.
                try
                {
                    for (int i = 0; i < 16; i++)
                        if (receive[i] == 'H')
                            digitalIn[i] = true;
                        else
                            digitalIn[i] = false;
                }
                catch
                {

                }
            }
            // Runs even when the port is closed, so the text boxes and buttons keep following the
            // check boxes.
            Auswerten();
        }



        /// <summary>
        /// Puts the window in the disconnected state: pin controls and the disconnect button off,
        /// connect enabled only when at least one port name was found.
        /// </summary>
        private void WindowModulB_Loaded(object sender, RoutedEventArgs e)
        {           
            buttonVerbinden.IsEnabled = false;
            buttonTrennen.IsEnabled = false;                      
            SetControls(false);
            // Liste der COM-Ports aufbauen
            String[] ports = SerialPort.GetPortNames();
            // Sorting is by string, so the list reads in order and the preselected index 0 is the
            // lowest name; "COM10" sorts before "COM2".
            Array.Sort(ports);
            if (ports.Length > 0)
            {
                foreach (String port in ports)
                    comboBoxPort.Items.Add(port);

                // Preselecting the first port gives comboBoxPort.Text a value before the connect
                // button becomes usable.
                comboBoxPort.SelectedIndex = 0;
                buttonVerbinden.IsEnabled = true;
            }

            // Clears entries 0 to 7 only; entries 8 to 15 keep the false they received when the
            // arrays were created.
            for (int i = 0; i < 8; i++)
            {
                digitalOut[i] = false;
                modus[i] = false;       
            }   
        }

        /// <summary>
        /// Switches all 16 toggle buttons and check boxes together. Auswerten later sets each
        /// button's IsEnabled from its check box again, so after SetControls(true) the next tick
        /// disables the buttons of checked pins.
        /// </summary>
        private void SetControls(bool status)
        {
            buttonGpio0.IsEnabled = status;
            buttonGpio1.IsEnabled = status;
            buttonGpio2.IsEnabled = status;
            buttonGpio3.IsEnabled = status;
            buttonGpio4.IsEnabled = status;
            buttonGpio5.IsEnabled = status;
            buttonGpio6.IsEnabled = status;
            buttonGpio7.IsEnabled = status;
            buttonGpio8.IsEnabled = status;
            buttonGpio9.IsEnabled = status;
            buttonGpio10.IsEnabled = status;
            buttonGpio11.IsEnabled = status;
            buttonGpio12.IsEnabled = status;
            buttonGpio13.IsEnabled = status;
            buttonGpio14.IsEnabled = status;
            buttonGpio15.IsEnabled = status;

            checkBoxGpio0.IsEnabled = status;
            checkBoxGpio1.IsEnabled = status;
            checkBoxGpio2.IsEnabled = status;
            checkBoxGpio3.IsEnabled = status;
            checkBoxGpio4.IsEnabled = status;
            checkBoxGpio5.IsEnabled = status;
            checkBoxGpio6.IsEnabled = status;
            checkBoxGpio7.IsEnabled = status;
            checkBoxGpio8.IsEnabled = status;
            checkBoxGpio9.IsEnabled = status;
            checkBoxGpio10.IsEnabled = status;
            checkBoxGpio11.IsEnabled = status;
            checkBoxGpio12.IsEnabled = status;
            checkBoxGpio13.IsEnabled = status;
            checkBoxGpio14.IsEnabled = status;
            checkBoxGpio15.IsEnabled = status;
        }

        /// <summary>
        /// Acts only while a port is open, and runs the same steps as ButtonTrennen_Click, without
        /// clearing the arrays.
        /// </summary>
        private void WindowModulB_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (serialPort.IsOpen)
            {
                // The cOut rebuilt here is never sent; the fixed frame below is what goes to the
                // device.
                Auswerten();
                // Stop the timer before closing, as on disconnect, so that no tick reaches
                // BytesToRead on the closed port.
                timer.Stop();
                // Same 33-character layout as cOut: it matches what Auswerten would build with
                // every box unchecked and every level false.
                serialPort.Write("AAAAAAAAAAAAAAAA-LLLLLLLLLLLLLLLL");
                serialPort.Close();
            }
        }
        
        /// <summary>
        /// The UI is switched to the connected state before Open so that the catch can undo all of
        /// it in one place. Any exception from setting PortName, from Open (for example a port
        /// already in use) or from timer.Start lands there.
        /// </summary>
        private void ButtonVerbinden_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                comboBoxPort.IsEnabled = false;
                buttonVerbinden.IsEnabled = false;
                buttonTrennen.IsEnabled = true;
                SetControls(true);
                serialPort.PortName = comboBoxPort.Text;
                // 9600 baud; data bits, parity and stop bits stay at the SerialPort defaults of 8,
                // none and one.
                serialPort.BaudRate = 9600;
                serialPort.DtrEnable = false;
                serialPort.RtsEnable = true;
                serialPort.Open();
                // Started last, so the first tick finds the port already open.
                timer.Start();
            }
            catch
            {
                // Restores exactly the state set at load and on disconnect, then tells the user.
                comboBoxPort.IsEnabled = true;
                buttonVerbinden.IsEnabled = true;
                buttonTrennen.IsEnabled = false;
                SetControls(false);
                MessageBox.Show("Die Schnittstelle konnte nicht geöffnet werden!");
            }            
        }
        /// <summary>
        /// Clears every pin, refreshes the controls, stops the timer, then writes the fixed frame
        /// and closes the port. The timer is stopped before Close so that no later tick runs on a
        /// closed port.
        /// </summary>
        private void ButtonTrennen_Click(object sender, RoutedEventArgs e)
        {
            comboBoxPort.IsEnabled = true;
            buttonVerbinden.IsEnabled = true;
            buttonTrennen.IsEnabled = false;
            SetControls(false);

            //für den nächsten Test alles wieder ausschalten
            for (int i = 0; i < 16; i++)
            {
                modus[i] = false;
                digitalOut[i] = false;
            }

            // Shows the cleared levels: unchecked pins now read "L". It also re-enables the toggle
            // buttons of unchecked pins that SetControls(false) disabled above, and rebuilds modus
            // from the check boxes. The cOut it produces is not sent, because the fixed frame
            // below is written instead.
            Auswerten();
            timer.Stop();
            serialPort.Write("AAAAAAAAAAAAAAAA-LLLLLLLLLLLLLLLL");
            serialPort.Close();
        }

        /// <summary>
        /// Only flips the stored level; the text box and the frame follow at the next Auswerten,
        /// within one 100 ms tick. Auswerten keeps the button disabled while the pin's box is
        /// checked.
        /// </summary>
        private void ButtonGpio0_Click(object sender, RoutedEventArgs e)
        {
            if (digitalOut[0])
                digitalOut[0] = false;
            else
                digitalOut[0] = true;
        }

        /// <summary>
        /// Same toggle for pin 1; the handlers down to pin 15 differ only in index.
        /// </summary>
        private void ButtonGpio1_Click(object sender, RoutedEventArgs e)
        {
            if (digitalOut[1])
                digitalOut[1] = false;
            else
                digitalOut[1] = true;
        }

        private void ButtonGpio2_Click(object sender, RoutedEventArgs e)
        {
            if (digitalOut[2])
                digitalOut[2] = false;
            else
                digitalOut[2] = true;
        }

        private void ButtonGpio3_Click(object sender, RoutedEventArgs e)
        {
            if (digitalOut[3])
                digitalOut[3] = false;
            else
                digitalOut[3] = true;
        }

        private void ButtonGpio4_Click(object sender, RoutedEventArgs e)
        {
            if (digitalOut[4])
                digitalOut[4] = false;
            else
                digitalOut[4] = true;
        }

        private void ButtonGpio5_Click(object sender, RoutedEventArgs e)
        {
            if (digitalOut[5])
                digitalOut[5] = false;
            else
                digitalOut[5] = true;
        }

        private void ButtonGpio6_Click(object sender, RoutedEventArgs e)
        {
            if (digitalOut[6])
                digitalOut[6] = false;
            else
                digitalOut[6] = true;
        }

        private void ButtonGpio7_Click(object sender, RoutedEventArgs e)
        {
            if (digitalOut[7])
                digitalOut[7] = false;
            else
                digitalOut[7] = true;
        }

        private void ButtonGpio8_Click(object sender, RoutedEventArgs e)
        {
            if (digitalOut[8])
                digitalOut[8] = false;
            else
                digitalOut[8] = true;
        }

        private void ButtonGpio9_Click(object sender, RoutedEventArgs e)
        {
            if (digitalOut[9])
                digitalOut[9] = false;
            else
                digitalOut[9] = true;
        }

        private void ButtonGpio10_Click(object sender, RoutedEventArgs e)
        {
            if (digitalOut[10])
                digitalOut[10] = false;
            else
                digitalOut[10] = true;
        }

        private void ButtonGpio11_Click(object sender, RoutedEventArgs e)
        {
            if (digitalOut[11])
                digitalOut[11] = false;
            else
                digitalOut[11] = true;
        }

        private void ButtonGpio12_Click(object sender, RoutedEventArgs e)
        {
            if (digitalOut[12])
                digitalOut[12] = false;
            else
                digitalOut[12] = true;
        }

        private void ButtonGpio13_Click(object sender, RoutedEventArgs e)
        {
            if (digitalOut[13])
                digitalOut[13] = false;
            else
                digitalOut[13] = true;
        }

        private void ButtonGpio14_Click(object sender, RoutedEventArgs e)
        {
            if (digitalOut[14])
                digitalOut[14] = false;
            else
                digitalOut[14] = true;
        }

        /// <summary>
        /// Last of the sixteen toggles; Auswerten has no other way to learn a button press than
        /// through digitalOut.
        /// </summary>
        private void ButtonGpio15_Click(object sender, RoutedEventArgs e)
        {
            if (digitalOut[15])
                digitalOut[15] = false;
            else
                digitalOut[15] = true;
        }

        /// <summary>
        /// Called by every tick and before any disconnect. Pin by pin, it copies the check box into
        /// modus, colors the text box orange (checked) or light steel blue, disables or enables the
        /// toggle button, and shows "H" or "L" from digitalIn when checked or from digitalOut
        /// otherwise. It then encodes modus and digitalOut into cOut for the next write.
        /// </summary>
        private void Auswerten()
        {
            // IsChecked is a nullable bool, so both false and the indeterminate null take the else
            // branch and count as mode 'A'.
            if (checkBoxGpio0.IsChecked == true)
            {
                modus[0] = true;
                textBoxGpio0.Background = Brushes.Orange;
                buttonGpio0.IsEnabled = false;
                // Shows the level received on the last tick, not the one set with the button.
                if (digitalIn[0])
                    textBoxGpio0.Text = "H";
                else
                    textBoxGpio0.Text = "L";
            }
            else
            {
                modus[0] = false;
                textBoxGpio0.Background = Brushes.LightSteelBlue;
                buttonGpio0.IsEnabled = true;
                // Shows the level the user set, which is also what the frame carries for this pin.
                if (digitalOut[0])
                    textBoxGpio0.Text = "H";
                else
                    textBoxGpio0.Text = "L";
            }

            // Pins 1 to 15 repeat pin 0's block with their own controls and index.
            if (checkBoxGpio1.IsChecked == true)
            {
                modus[1] = true;
                textBoxGpio1.Background = Brushes.Orange;
                buttonGpio1.IsEnabled = false;
                if (digitalIn[1])
                    textBoxGpio1.Text = "H";
                else
                    textBoxGpio1.Text = "L";
            }
            else
            {
                modus[1] = false;
                textBoxGpio1.Background = Brushes.LightSteelBlue;
                buttonGpio1.IsEnabled = true;
                if (digitalOut[1])
                    textBoxGpio1.Text = "H";
                else
                    textBoxGpio1.Text = "L";
            }

            if (checkBoxGpio2.IsChecked == true)
            {
                modus[2] = true;
                textBoxGpio2.Background = Brushes.Orange;
                buttonGpio2.IsEnabled = false;
                if (digitalIn[2])
                    textBoxGpio2.Text = "H";
                else
                    textBoxGpio2.Text = "L";
            }
            else
            {
                modus[2] = false;
                textBoxGpio2.Background = Brushes.LightSteelBlue;
                buttonGpio2.IsEnabled = true;
                if (digitalOut[2])
                    textBoxGpio2.Text = "H";
                else
                    textBoxGpio2.Text = "L";
            }

            if (checkBoxGpio3.IsChecked == true)
            {
                modus[3] = true;
                textBoxGpio3.Background = Brushes.Orange;
                buttonGpio3.IsEnabled = false;
                if (digitalIn[3])
                    textBoxGpio3.Text = "H";
                else
                    textBoxGpio3.Text = "L";
            }
            else
            {
                modus[3] = false;
                textBoxGpio3.Background = Brushes.LightSteelBlue;
                buttonGpio3.IsEnabled = true;
                if (digitalOut[3])
                    textBoxGpio3.Text = "H";
                else
                    textBoxGpio3.Text = "L";
            }

            if (checkBoxGpio4.IsChecked == true)
            {
                modus[4] = true;
                textBoxGpio4.Background = Brushes.Orange;
                buttonGpio4.IsEnabled = false;
                if (digitalIn[4])
                    textBoxGpio4.Text = "H";
                else
                    textBoxGpio4.Text = "L";
            }
            else
            {
                modus[4] = false;
                textBoxGpio4.Background = Brushes.LightSteelBlue;
                buttonGpio4.IsEnabled = true;
                if (digitalOut[4])
                    textBoxGpio4.Text = "H";
                else
                    textBoxGpio4.Text = "L";
            }

            if (checkBoxGpio5.IsChecked == true)
            {
                modus[5] = true;
                textBoxGpio5.Background = Brushes.Orange;
                buttonGpio5.IsEnabled = false;
                if (digitalIn[5])
                    textBoxGpio5.Text = "H";
                else
                    textBoxGpio5.Text = "L";
            }
            else
            {
                modus[5] = false;
                textBoxGpio5.Background = Brushes.LightSteelBlue;
                buttonGpio5.IsEnabled = true;
                if (digitalOut[5])
                    textBoxGpio5.Text = "H";
                else
                    textBoxGpio5.Text = "L";
            }

            if (checkBoxGpio6.IsChecked == true)
            {
                modus[6] = true;
                textBoxGpio6.Background = Brushes.Orange;
                buttonGpio6.IsEnabled = false;
                if (digitalIn[6])
                    textBoxGpio6.Text = "H";
                else
                    textBoxGpio6.Text = "L";
            }
            else
            {
                modus[6] = false;
                textBoxGpio6.Background = Brushes.LightSteelBlue;
                buttonGpio6.IsEnabled = true;
                if (digitalOut[6])
                    textBoxGpio6.Text = "H";
                else
                    textBoxGpio6.Text = "L";
            }

            if (checkBoxGpio7.IsChecked == true)
            {
                modus[7] = true;
                textBoxGpio7.Background = Brushes.Orange;
                buttonGpio7.IsEnabled = false;
                if (digitalIn[7])
                    textBoxGpio7.Text = "H";
                else
                    textBoxGpio7.Text = "L";
            }
            else
            {
                modus[7] = false;
                textBoxGpio7.Background = Brushes.LightSteelBlue;
                buttonGpio7.IsEnabled = true;
                if (digitalOut[7])
                    textBoxGpio7.Text = "H";
                else
                    textBoxGpio7.Text = "L";
            }

            if (checkBoxGpio8.IsChecked == true)
            {
                modus[8] = true;
                textBoxGpio8.Background = Brushes.Orange;
                buttonGpio8.IsEnabled = false;
                if (digitalIn[8])
                    textBoxGpio8.Text = "H";
                else
                    textBoxGpio8.Text = "L";
            }
            else
            {
                modus[8] = false;
                textBoxGpio8.Background = Brushes.LightSteelBlue;
                buttonGpio8.IsEnabled = true;
                if (digitalOut[8])
                    textBoxGpio8.Text = "H";
                else
                    textBoxGpio8.Text = "L";
            }

            if (checkBoxGpio9.IsChecked == true)
            {
                modus[9] = true;
                textBoxGpio9.Background = Brushes.Orange;
                buttonGpio9.IsEnabled = false;
                if (digitalIn[9])
                    textBoxGpio9.Text = "H";
                else
                    textBoxGpio9.Text = "L";
            }
            else
            {
                modus[9] = false;
                textBoxGpio9.Background = Brushes.LightSteelBlue;
                buttonGpio9.IsEnabled = true;
                if (digitalOut[9])
                    textBoxGpio9.Text = "H";
                else
                    textBoxGpio9.Text = "L";
            }

            if (checkBoxGpio10.IsChecked == true)
            {
                modus[10] = true;
                textBoxGpio10.Background = Brushes.Orange;
                buttonGpio10.IsEnabled = false;
                if (digitalIn[10])
                    textBoxGpio10.Text = "H";
                else
                    textBoxGpio10.Text = "L";
            }
            else
            {
                modus[10] = false;
                textBoxGpio10.Background = Brushes.LightSteelBlue;
                buttonGpio10.IsEnabled = true;
                if (digitalOut[10])
                    textBoxGpio10.Text = "H";
                else
                    textBoxGpio10.Text = "L";
            }

            if (checkBoxGpio11.IsChecked == true)
            {
                modus[11] = true;
                textBoxGpio11.Background = Brushes.Orange;
                buttonGpio11.IsEnabled = false;
                if (digitalIn[11])
                    textBoxGpio11.Text = "H";
                else
                    textBoxGpio11.Text = "L";
            }
            else
            {
                modus[11] = false;
                textBoxGpio11.Background = Brushes.LightSteelBlue;
                buttonGpio11.IsEnabled = true;
                if (digitalOut[11])
                    textBoxGpio11.Text = "H";
                else
                    textBoxGpio11.Text = "L";
            }

            if (checkBoxGpio12.IsChecked == true)
            {
                modus[12] = true;
                textBoxGpio12.Background = Brushes.Orange;
                buttonGpio12.IsEnabled = false;
                if (digitalIn[12])
                    textBoxGpio12.Text = "H";
                else
                    textBoxGpio12.Text = "L";
            }
            else
            {
                modus[12] = false;
                textBoxGpio12.Background = Brushes.LightSteelBlue;
                buttonGpio12.IsEnabled = true;
                if (digitalOut[12])
                    textBoxGpio12.Text = "H";
                else
                    textBoxGpio12.Text = "L";
            }

            if (checkBoxGpio13.IsChecked == true)
            {
                modus[13] = true;
                textBoxGpio13.Background = Brushes.Orange;
                buttonGpio13.IsEnabled = false;
                if (digitalIn[13])
                    textBoxGpio13.Text = "H";
                else
                    textBoxGpio13.Text = "L";
            }
            else
            {
                modus[13] = false;
                textBoxGpio13.Background = Brushes.LightSteelBlue;
                buttonGpio13.IsEnabled = true;
                if (digitalOut[13])
                    textBoxGpio13.Text = "H";
                else
                    textBoxGpio13.Text = "L";
            }

            if (checkBoxGpio14.IsChecked == true)
            {
                modus[14] = true;
                textBoxGpio14.Background = Brushes.Orange;
                buttonGpio14.IsEnabled = false;
                if (digitalIn[14])
                    textBoxGpio14.Text = "H";
                else
                    textBoxGpio14.Text = "L";
            }
            else
            {
                modus[14] = false;
                textBoxGpio14.Background = Brushes.LightSteelBlue;
                buttonGpio14.IsEnabled = true;
                if (digitalOut[14])
                    textBoxGpio14.Text = "H";
                else
                    textBoxGpio14.Text = "L";
            }

            // After this last block, modus holds the state of all 16 check boxes, which the loops
            // below encode.
            if (checkBoxGpio15.IsChecked == true)
            {
                modus[15] = true;
                textBoxGpio15.Background = Brushes.Orange;
                buttonGpio15.IsEnabled = false;
                if (digitalIn[15])
                    textBoxGpio15.Text = "H";
                else
                    textBoxGpio15.Text = "L";
            }
            else
            {
                modus[15] = false;
                textBoxGpio15.Background = Brushes.LightSteelBlue;
                buttonGpio15.IsEnabled = true;
                if (digitalOut[15])
                    textBoxGpio15.Text = "H";
                else
                    textBoxGpio15.Text = "L";
            }    
           
            // Characters 0 to 15: 'E' for a checked pin, 'A' otherwise.
            for (int i = 0; i < 16; i++)
            {
                if (modus[i])
                    cOut[i] = 'E';
                else
                    cOut[i] = 'A';
            }

            // Separator between the 16 mode characters and the 16 level characters.
            cOut[16] = '-';

            // Pin i's level goes to index 17 + i, so pin 15 lands at 32, the last character sent.
            // With pin 2 checked and only digitalOut[5] true, the frame reads
            // "AAEAAAAAAAAAAAAA-LLLLLHLLLLLLLLLL".
            for (int i = 0; i < 16; i++)
            {
                if (digitalOut[i])
                    cOut[17 + i] = 'H';
                else
                    cOut[17 + i] = 'L';
            }
        }
    }
}
