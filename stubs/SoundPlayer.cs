// Stand-in for System.Media.SoundPlayer (System.Windows.Extensions, which only throws off Windows):
// Play hands the wave to aplay (alsa-utils) and does not wait for it; it throws when aplay cannot be started.
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace System.Media
{
    public class SoundPlayer
    {
        private readonly Stream _stream;

        public SoundPlayer(Stream stream)
        {
            _stream = stream;
        }

        /// <summary>
        /// Starts aplay with the wave on its input and returns while it plays
        /// </summary>
        public void Play()
        {
            var process = Process.Start(new ProcessStartInfo("aplay", "-q") { UseShellExecute = false, RedirectStandardInput = true });
            Task.Run(() =>
            {
                using (process)
                {
                    _stream.CopyTo(process.StandardInput.BaseStream);
                    process.StandardInput.Close();
                    process.WaitForExit();
                }
            });
        }
    }
}
