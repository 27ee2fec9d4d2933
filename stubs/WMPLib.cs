// Stand-in for WMPLib, the COM interop of Windows Media Player, which only Windows has.
// It keeps the interop's names, with only the members that sWMPCui calls. It plays no sound:
// play() says on standard error what it would play and raises the play states on a thread of
// its own. Each folder listed in the environment variable WMPLIB_CDROM (separated by the path
// separator) stands for the disc in one CD drive, its files in name order being the tracks.
using System;
using System.Linq;

namespace WMPLib
{
    public enum WMPPlayState
    {
        wmppsStopped = 1,
        wmppsPlaying = 3,
        wmppsMediaEnded = 8,
        wmppsReady = 10
    }

    public delegate void _WMPOCXEvents_PlayStateChangeEventHandler(int NewState);

    public interface IWMPMedia
    {
        string sourceURL { get; }
    }

    public interface IWMPPlaylist
    {
        int count { get; }
        IWMPMedia this[int lIndex] { get; }
    }

    public interface IWMPCdrom
    {
        IWMPPlaylist Playlist { get; }
    }

    public interface IWMPCdromCollection
    {
        int count { get; }
        IWMPCdrom Item(int lIndex);
    }

    public interface IWMPSettings
    {
        int volume { get; set; }
    }

    public interface IWMPControls
    {
        void play();
    }

    public interface WindowsMediaPlayer
    {
        string URL { get; set; }
        IWMPSettings settings { get; }
        IWMPControls controls { get; }
        IWMPCdromCollection cdromCollection { get; }
        event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;
    }

    public class WindowsMediaPlayerClass : WindowsMediaPlayer, IWMPSettings, IWMPControls
    {
        public string URL { get; set; }
        public IWMPSettings settings { get { return this; } }
        public IWMPControls controls { get { return this; } }
        public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;

        int IWMPSettings.volume { get; set; }

        public IWMPCdromCollection cdromCollection
        {
            get
            {
                string drives = Environment.GetEnvironmentVariable("WMPLIB_CDROM") ?? "";
                return new CdromCollection(drives.Split(
                    new char[] { System.IO.Path.PathSeparator },
                    StringSplitOptions.RemoveEmptyEntries));
            }
        }

        void IWMPControls.play()
        {
            string url = this.URL;
            Console.Error.WriteLine(
                "WMPLib stand-in: playing " + url + " at volume " + this.settings.volume);
            new System.Threading.Thread(() =>
            {
                if (System.IO.File.Exists(url))
                {
                    this.Raise(WMPPlayState.wmppsPlaying);
                    this.Raise(WMPPlayState.wmppsMediaEnded);
                }
                else
                {
                    this.Raise(WMPPlayState.wmppsReady);
                }
            }).Start();
        }

        void Raise(WMPPlayState state)
        {
            this.PlayStateChange?.Invoke((int)state);
        }
    }

    class CdromCollection : IWMPCdromCollection
    {
        readonly string[] folders;

        public CdromCollection(string[] folders)
        {
            this.folders = folders;
        }

        public int count { get { return this.folders.Length; } }

        public IWMPCdrom Item(int lIndex)
        {
            return new Cdrom(this.folders[lIndex]);
        }
    }

    // A drive and the playlist of its disc; a folder that does not exist is an empty drive.
    class Cdrom : IWMPCdrom, IWMPPlaylist
    {
        readonly string[] tracks;

        public Cdrom(string folder)
        {
            this.tracks = System.IO.Directory.Exists(folder)
                ? System.IO.Directory.GetFiles(folder)
                    .Select(System.IO.Path.GetFullPath)
                    .OrderBy(f => f, StringComparer.Ordinal)
                    .ToArray()
                : new string[0];
        }

        public IWMPPlaylist Playlist { get { return this; } }

        public int count { get { return this.tracks.Length; } }

        public IWMPMedia this[int lIndex] { get { return new Media(this.tracks[lIndex]); } }
    }

    class Media : IWMPMedia
    {
        public Media(string sourceURL)
        {
            this.sourceURL = sourceURL;
        }

        public string sourceURL { get; private set; }
    }
}
