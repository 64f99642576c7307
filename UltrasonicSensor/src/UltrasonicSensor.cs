using System;
using System.Globalization;
using System.IO.Ports;
using System.Management;
using System.Text;

namespace UltrasonicSensor
{
    public static class UltrasonicSensor
    {
        private const double MinVersion = 3.0;

        private const string Config = "config";
        /// <summary>
        /// The five numbers are sent as fixed arguments of the config command, separated by single
        /// spaces and ending in a newline.
        /// </summary>
        private const string Configuration = " " + "1000" + " " + "1" + " " + "300" + " " + "100" + " " + "3";
        private const string ConfigCommand = Config + Configuration + "\n";
        private const string ResetCommand = "reset\n";
        private const string MeasureCommand = "measure\n";
        private const string BufferSizeCommand = "getBufferSize\n";
        private const string AbortCommand = "abort\n";

        //Errors 
        private const int NoUltrasonicInstalled = 0;
        /// <summary>
        /// AllOk and NoUltrasonicInstalled are both 0, so callers must use the return value's
        /// meaning from the method they called.
        /// </summary>
        private const int AllOk = 0;
        private const int CommandFailed = 1;
        private const int OldVersion = 2;
        private const int FailedReset = 3;
        private const int FailedStop = 4;
        private const int BadBufferSize = 5;
        /// <summary>
        /// Milliseconds to wait for a whole reply line.
        /// </summary>
        private const int ReplyTimeout = 1000;

            


        private static SerialPort MicroController = new SerialPort();
        private static int com;
        private static int buffer_size;


        /// <summary>
        /// Searches the microcontroller connected to the ultrasonic sensor.
        /// </summary>
        /// <returns>Returns the com port number that the ultrasonic sensor is connected to.</returns>
        public static int IsUltrasonicInstalled()
        {
            string result;
            // Get all serial ports (COM)
            result = SearchMicroController();
            if (result == null)
            {
                //if none found returns 0 hence is not connected
                return NoUltrasonicInstalled;
            }
            //If found set port number from COM string and setup communication
            com = Int32.Parse(result.Replace("COM",""));
            Setup("COM" + com.ToString(), 921600);
            //Return com port number
            return com;
        }

        /// <summary>
        /// Starts the ultrasonic sensor. Bring sensor to a state where it is ready to read.
        /// This is the first function of the sensor that needs to be called before using the sensor.
        /// </summary>
        /// <returns></returns>
        public static int UltrasonicStart()
        {
            //Clear serial chanel
            while (MicroController.BytesToRead > 0)
            {
                // Drains bytes left from earlier commands so the next read returns only the reply
                // to the config command.
                MicroController.ReadExisting();
            }

            //Execute the configuration command
            WriteSerialText(MicroController, ConfigCommand);
            string result = ReadSerialText(MicroController);

            //If correct result - Recieve Version
            if (result.Contains("Ultrasonic Sensor version "))
            {
                double version;
                //Check version if condition(s) are met
                if (Double.TryParse(result.Replace("Ultrasonic Sensor version ",""), NumberStyles.Float, CultureInfo.InvariantCulture, out version))
                {
                    //Checks if version is above minimum version supported
                    if (version < MinVersion)
                    {
                        return OldVersion;
                    }
                }
                else
                {
                    //Parse expression failed
                    return CommandFailed;
                }
            }
            else
            {
                //Configuration command did not work
                return FailedReset;
            }

            //Execute Reset command
            WriteSerialText(MicroController, ResetCommand);
            result = ReadSerialText(MicroController);
            //Checks if reset command was sucecssful
            if (result.Contains("Reset"))
            {
                //Sensor is now ready to be used, in a reset state
                return AllOk;
            }
            else
            {
                //Return that the sensor did not respond to reset command properly.
                return FailedReset;
            }


        }

        /// <summary>
        /// Stops the ultrasonic sensor. Bring sensor to a state where it is not measuring.
        /// This is the last function of the sensor that needs to be called after using the sensor.
        /// </summary>
        /// <returns></returns>
        public static int UltrasonicStop()
        {
            //Execute abort command, to stop sensor from continuing to measure.
            WriteSerialText(MicroController, AbortCommand);
            //Checks if respond is correct
            string result = ReadSerialText(MicroController);
            if (result.Contains("Aborted"))
            {
                //Sensor is now in a not measuring state
                return AllOk;
            }
            else
            {
                //Return that the sensor did not respond to abort command properly, return error message
                return FailedStop;
            }
        }

        /// <summary>
        /// This function must be called to get the buffer size, which reflects the amount of data recieved from the sensor.
        /// </summary>
        /// <returns></returns>
        public static int GetSize()
        {
            //Request sensor for the buffer size, that depends n the configuration
            WriteSerialText(MicroController, BufferSizeCommand);
            string result = ReadSerialText(MicroController);
            //Try parse if is correct
            if (Int32.TryParse(result.TrimEnd('\r', '\n'), out buffer_size))
            {
                // The size shares its return with the error codes, so a real buffer size of 5
                // cannot be told apart from BadBufferSize.
                return buffer_size;
            }
            else
            {
                //failed to get buffer size
                return BadBufferSize;
            }
        }

        public static int GetData(ref IntPtr data)
        {
            //Request measurement
            WriteSerialText(MicroController, MeasureCommand);

            //Amount of data in bytes
            int dataLength = buffer_size * 8;

            //create array to hold all data
            byte[] measurements = new byte[dataLength];

            //Index for filling up data array
            int i = 0;

            //Wait for all data to arrive
            while (i < dataLength)
            {
                // This polls BytesToRead, sleeping while nothing has come, and without a timeout, so
                // it blocks until every expected byte has arrived.
                int numberOfBytes = MicroController.BytesToRead;
                if (numberOfBytes != 0)
                {
                    //Specify of many bytes safe to read
                    int bytesToRead = Math.Min(numberOfBytes, dataLength - i);
                    //Read safe bytes and increment frame counter
                    int readBytes = MicroController.Read(measurements, i, bytesToRead);
                    i += readBytes;
                }
                else
                {
                    System.Threading.Thread.Sleep(1);
                }
            }

            //Allocate memory for all data
            data = System.Runtime.InteropServices.Marshal.AllocHGlobal(dataLength);
            //Store data on given memory location
            System.Runtime.InteropServices.Marshal.Copy(measurements, 0, data, dataLength);

            return AllOk;
        }


        /// <summary>
        /// Configures serial communication with required parameters
        /// </summary>
        /// <param name="port"></param>
        /// <param name="baudrate"></param>
        private static void Setup(string port, int baudrate)
        {
            //Check if serial port connection is already open
            if (MicroController.PortName == port && MicroController.IsOpen)
            {
                // A second call for the same open port keeps whatever settings the first call
                // left.
                return;
            }

            //If connection is not open, open it
            MicroController.PortName = port;
            MicroController.BaudRate = baudrate;
            MicroController.Parity = Parity.None;
            MicroController.DataBits = 8;
            MicroController.StopBits = StopBits.One;
            MicroController.ReadTimeout = 10; //10 ms
            MicroController.WriteTimeout = 10; //10 ms
            MicroController.Handshake = Handshake.None;
            MicroController.DtrEnable = true;
            MicroController.RtsEnable = true;
            MicroController.Open();
            MicroController.RtsEnable = false;
            // Both DTR and RTS are asserted before Open and RTS is dropped right after, and the
            // thread then waits one second before any command is sent; changing this order or
            // shortening the wait changes what the device sees at connect time.
            System.Threading.Thread.Sleep(1000);
        }

        /// <summary>
        /// Searches through all serial ports, and returns string.
        /// </summary>
        /// <returns>If ultrasonic is found returns string of serial port else returns NULL.</returns>
        private static string SearchMicroController()
        {
            //Get All serial ports
            string[] portNames = SerialPort.GetPortNames();
            // The WMI query matches only CP210x bridges by their display name, which includes
            // "(COMn)".
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Name LIKE '%Silicon Labs CP210x USB to UART Bridge (COM%'");
            ManagementObjectCollection portList = searcher.Get();

            //Search through all serial ports (port variable) in all serial ports in use (porList varible), check if any of the serial ports are the microcontroller
            foreach (string port in portNames)
            {
                foreach (ManagementObject pnpEntity in portList)
                {
                    // Matches the port name in parentheses, so "COM1" does not match a device named
                    // with "COM10"; the first port in GetPortNames order that matches is returned.
                    if (pnpEntity.Properties["Name"].Value.ToString().Contains("(" + port + ")"))
                    {
                        return port;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Writes a string into byte and to serial port to microcontroller with specified command.
        /// </summary>
        /// <param name="serialPort">Serial port where the microcontroller is connected</param>
        /// <param name="command">String command that should be sent</param>
        private static void WriteSerialText(SerialPort serialPort, string command)
        {
            // convert command string to byte array
            byte[] packet = Encoding.UTF8.GetBytes(command);
            // send back to Arduino
            serialPort.Write(packet, 0, packet.Length);
        }

        /// <summary>
        /// Reads serial port and sets it into a string
        /// </summary>
        /// <param name="serialPort">Serial port where the microcontroller is connected</param>
        /// <returns>Returns string from serial port</returns>
        private static string ReadSerialText(SerialPort serialPort)
        {
            // Read from Arduino until the reply's closing newline, sleeping between polls; a sensor
            // that does not finish its reply within ReplyTimeout gives what came so far.
            string reply = string.Empty;
            long deadline = Environment.TickCount64 + ReplyTimeout;
            while (!reply.EndsWith("\n") && Environment.TickCount64 < deadline)
            {
                System.Threading.Thread.Sleep(1);
                reply += serialPort.ReadExisting();
            }
            return reply;
        }


    }
}
