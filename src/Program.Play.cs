using WMPLib;

namespace sWMPCui
{
    partial class Program
    {
        /// <summary>
        /// Opens the selected file with the program given by /program, or plays it at Volume and
        /// stays until the play state handler ends the process.
        /// </summary>
        public void Play()
        {
            if (this.audioFileName == null)
            {
                return;
            }

            if (0 < this.eProg.Length)
            {
                // The external program gets /programargs first, then the file in double quotes.
                System.Diagnostics.Process.Start(
                    this.eProg,
                    this.eArgs + " \"" + this.audioFileName + "\"");
                return;
            }

            // A player of its own for playback; the one made in Init only reads the CD collection.
            WindowsMediaPlayer player = new WindowsMediaPlayerClass();
            player.PlayStateChange += this.axWindowsMediaPlayer1_PlayStateChange;
            player.settings.volume = this.Volume;
            player.URL = this.audioFileName;
            player.controls.play();

            while (this.IsPlaying)
            {
                System.Threading.Thread.Sleep(100);
            }
        }
    }
}
