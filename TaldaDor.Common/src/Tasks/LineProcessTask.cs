using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TaldaDor.Common.Devices;
using TaldaDor.Common.Machine;
using WindowsInput;
using WindowsInput.Native;

namespace TaldaDor.Common.Tasks
{
    /// <summary>
    /// Barcode data
    /// </summary>
    internal class ReadedBarcode
    {
        /// <summary>
        /// Readed barcode
        /// </summary>
        public string Barcode { get; set; }

        /// <summary>
        /// Readed time
        /// </summary>
        public DateTime Time { get; set; }
    }

    /// <summary>
    /// Hepler task to process text from barcode and rfid reader
    /// </summary>
    public abstract class LineProcessTask : MachineTask<ClientMachineBase>
    {
        /// <summary>
        /// Exit condition
        /// </summary>
        /// <returns></returns>
        protected abstract bool IsDone();

        /// <summary>
        /// Type of the device
        /// </summary>
        private IODeviceType _deviceType;

        /// <summary>
        /// Recent reads kept for AntiRepeat. Entries older than AntiRepeatMeltdown seconds are
        /// dropped on each read.
        /// </summary>
        private List<ReadedBarcode> ReadedBarcodes;

        /// <summary>
        /// Initing task
        /// </summary>
        /// <param name="machine">Owner machine</param>
        /// <param name="deviceType">Type of the device</param>
        public LineProcessTask(ClientMachineBase machine, IODeviceType deviceType) : base("Line Process Task", machine)
        {
            this._deviceType = deviceType;
        }

        protected override void init()
        {
            ReadedBarcodes = new List<ReadedBarcode>();
        }

        /// <summary>
        /// Run, if data exist
        /// </summary>
        /// <returns></returns>
        protected override bool canRun()
        {
            if (!checkDevices(new Devices.Device[] { _machine }))
                return false;
            if(_machine.RootSettings.ServerSettings == null)
                return false;
            return true;
        }

        /// <summary>
        /// Process barcode settings and prepare text to send
        /// </summary>
        /// <param name="_barcode_settings">reader</param>
        protected void ProcessBarcodeReader(ReaderSettings _barcode_settings)
        {
            // Takes the pending line and clears it, so each line is handled once. A duplicate
            // inside the anti-repeat window is cleared but not sent.
            string line = _barcode_settings.LineToSend;
            ReadedBarcode equ = null;
            if (!string.IsNullOrEmpty(line))
            {
                if (_barcode_settings.AntiRepeat)
                {
                    var now = DateTime.Now;
                    // For example, with a 3 second window, the same code read at 0 s and again at
                    // 2 s sends only the first read. A read at 4 s is sent again.
                    var Rbs = ReadedBarcodes.Where(b => b.Time.AddSeconds(_barcode_settings.AntiRepeatMeltdown) > now).ToList();
                    // A duplicate does not refresh its timestamp, so the window counts from the
                    // first read.
                    equ = Rbs.Where(r => r.Barcode == line).FirstOrDefault();
                    if (equ == null)
                        Rbs.Add(new ReadedBarcode()
                        {
                            Time = now,
                            Barcode = line
                        });
                    ReadedBarcodes = Rbs;
                }
            }
            if (!string.IsNullOrEmpty(line))
            {
                _barcode_settings.LineToSend = null;

                if (equ == null)
                {
                    _barcode_settings.LastReadedCodeRaw = line;
                    string txt = line;
                    
                    if (_barcode_settings.RegMode == RegexMode.Filter && !string.IsNullOrEmpty(_barcode_settings.RegexFilter))
                    {
                        // In filter mode only the first match is kept. If nothing matches, the
                        // text is empty but the prefix and suffix are still sent.
                        txt = Regex.Match(line, _barcode_settings.RegexFilter).Value;
                    }
                    if (_barcode_settings.RegMode == RegexMode.Replace && !string.IsNullOrEmpty(_barcode_settings.RegexFilter))
                    {
                        txt = Regex.Replace(line, _barcode_settings.RegexFilter, _barcode_settings.RegexReplace);
                    }
                    // Escaped \r, \n and \t typed into the prefix or suffix settings are turned
                    // into real control characters.
                    string readed = (_barcode_settings.UsePrefix ? _barcode_settings.Prefix
                            .Replace("\\r", "\r")
                            .Replace("\\n", "\n")
                            .Replace("\\t", "\t") : "") +
                            txt +
                            (_barcode_settings.UseSuffix ? _barcode_settings.Suffix
                            .Replace("\\r", "\r")
                            .Replace("\\n", "\n")
                            .Replace("\\t", "\t") : "") +
                            (_barcode_settings.AddTab ? "\t" : "") +
                            (_barcode_settings.AddEnter ? "\n" : "") +
                            (_barcode_settings.AddNewLine ? "\r\n" : "");
                    if (_barcode_settings.InputReaderMode == ReaderMode.VirtualKeyboard)
                    {
                        bool urlOpened = false;
                        if(_barcode_settings.OpenURL)
                        {
                            // An http or https line is opened instead of typed. It counts as
                            // handled even if starting it fails, so it is never typed either.
                            if (line.IndexOf("http://") == 0 || line.IndexOf("https://") == 0)
                            {
                                try
                                {
                                    var p = new System.Diagnostics.Process();
                                    p.StartInfo = new System.Diagnostics.ProcessStartInfo() { UseShellExecute = true, FileName = line };
                                    p.Start();
                                }
                                catch (Exception ex)
                                {
                                    Log.Warning("Process starting error: " + ex.Message);
                                }
                                urlOpened = true;
                            }
                        }

                        if (!urlOpened)
                        {
                            try
                            {
                                InputSimulator sim = new InputSimulator();
                                sim.Keyboard.TextEntry(readed);
                            }
                            catch (Exception ex)
                            {
                                Log.Warning("Input sending error: " + ex.Message);
                            }
                        }
                        
                    }
                    if (_barcode_settings.PlaySound)
                    {
                        // Played on a worker thread so the read loop is not blocked by sound
                        // loading.
                        Task.Run(() =>
                        {
                            try
                            {
                                var player = new SoundPlayer(Assembly.GetExecutingAssembly().GetManifestResourceStream("TaldaDor.Common.Sounds.simpletone.wav"));
                                player.Play();
                            }
                            catch(Exception ex)
                            {
                                Log.Warning("Play sound error: " + ex.Message);
                            }
                        });

                    }
                    // Lets subclasses disable the reader after a read, for example for single-shot
                    // reads.
                    if (IsDone())
                    {
                        _machine.DisableDevice(_deviceType);
                    }
                    // Holds the final text with prefix and suffix, even when input mode is not
                    // virtual keyboard.
                    _barcode_settings.LastReadedCode = readed;
                }
            }
        }

        /// <summary>
        /// No finalize here
        /// </summary>
        protected override void finalize() { }
    }
}
