/*
 * Provides a base for client tasks that take a line read by a barcode or RFID reader from that
 * reader's settings object. The line is checked for repeats, reshaped with an optional regex,
 * prefix and suffix, and then typed as simulated keystrokes or opened as a URL.
 * ProcessBarcodeReader is protected, so a derived task calls it and also supplies IsDone. After a
 * line is delivered, a true IsDone disables the device whose type was given to the constructor.
 * The list of recent reads is created in init, so init must run before the anti-repeat path is
 * used.
 */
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
        /// Recent accepted reads used for anti-repeat; the list is rebuilt on each anti-repeat
        /// check and drops expired entries.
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
            // Created here rather than in the constructor, so ProcessBarcodeReader with AntiRepeat
            // depends on init having run.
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
            // The task also waits until server settings are present.
            if(_machine.RootSettings.ServerSettings == null)
                return false;
            return true;
        }

        /// <summary>
        /// Process barcode settings and prepare text to send
        /// </summary>
        /// <param name="barcodeSettings">reader</param>
        protected void ProcessBarcodeReader(ReaderSettings barcodeSettings)
        {
            // LineToSend holds the pending input and is cleared below once taken, so each line is
            // handled once.
            string line = barcodeSettings.LineToSend;
            ReadedBarcode repeated = null;
            if (!string.IsNullOrEmpty(line))
            {
                if (barcodeSettings.AntiRepeat)
                {
                    var now = DateTime.Now;
                    // Keeps reads younger than AntiRepeatMeltdown seconds. Example with a 3-second
                    // window: "A" read at 10:00:00 is recorded. "A" at 10:00:02 matches and is
                    // suppressed without refreshing its time. At 10:00:04 the old entry has
                    // expired, so "A" passes and is recorded again.
                    var recentReads = ReadedBarcodes.Where(b => b.Time.AddSeconds(barcodeSettings.AntiRepeatMeltdown) > now).ToList();
                    repeated = recentReads.Where(r => r.Barcode == line).FirstOrDefault();
                    if (repeated == null)
                        recentReads.Add(new ReadedBarcode()
                        {
                            Time = now,
                            Barcode = line
                        });
                    // Replacing the list is also what discards the expired entries.
                    ReadedBarcodes = recentReads;
                }
            }
            if (!string.IsNullOrEmpty(line))
            {
                // Cleared for repeats too, so a suppressed line is consumed rather than retried.
                barcodeSettings.LineToSend = null;

                if (repeated == null)
                {
                    // Stores the line as read, before any regex or formatting.
                    barcodeSettings.LastReadedCodeRaw = line;
                    string txt = line;
                    
                    // Filter mode keeps only the first match, and text with no match becomes an
                    // empty string. For example, the pattern \d+ applied to "AB123C45" gives
                    // "123".
                    if (barcodeSettings.RegMode == RegexMode.Filter && !string.IsNullOrEmpty(barcodeSettings.RegexFilter))
                    {
                        txt = Regex.Match(line, barcodeSettings.RegexFilter).Value;
                    }
                    // Replace mode rewrites every match; for example, the pattern \s with an empty
                    // replacement removes all whitespace.
                    if (barcodeSettings.RegMode == RegexMode.Replace && !string.IsNullOrEmpty(barcodeSettings.RegexFilter))
                    {
                        txt = Regex.Replace(line, barcodeSettings.RegexFilter, barcodeSettings.RegexReplace);
                    }
                    // Settings write control characters as the literal pairs \r, \n and \t, which
                    // are turned into real characters here. Tab, LF and CRLF are then appended in
                    // that order. Example: txt "123", suffix "\t" with UseSuffix, and AddEnter
                    // give "123", a tab and a newline.
                    string readed = (barcodeSettings.UsePrefix ? barcodeSettings.Prefix
                            .Replace("\\r", "\r")
                            .Replace("\\n", "\n")
                            .Replace("\\t", "\t") : "") +
                            txt +
                            (barcodeSettings.UseSuffix ? barcodeSettings.Suffix
                            .Replace("\\r", "\r")
                            .Replace("\\n", "\n")
                            .Replace("\\t", "\t") : "") +
                            (barcodeSettings.AddTab ? "\t" : "") +
                            (barcodeSettings.AddEnter ? "\n" : "") +
                            (barcodeSettings.AddNewLine ? "\r\n" : "");
                    // Text is delivered only in virtual-keyboard mode; other modes still update
                    // the stored codes, play the sound and check IsDone.
                    if (barcodeSettings.InputReaderMode == ReaderMode.VirtualKeyboard)
                    {
                        bool urlOpened = false;
                        if(barcodeSettings.OpenURL)
                        {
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
                    if (barcodeSettings.PlaySound)
                    {
                        // The sound plays on the thread pool so that run is not held up; any
                        // failure is only logged.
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
                    // Checked only after a delivered line, since repeats never reach this point.
                    if (IsDone())
                    {
                        _machine.DisableDevice(_deviceType);
                    }
                    // Stores the formatted text, after delivery.
                    barcodeSettings.LastReadedCode = readed;
                }
            }
        }

        /// <summary>
        /// No finalize here
        /// </summary>
        protected override void finalize() { }
    }
}
