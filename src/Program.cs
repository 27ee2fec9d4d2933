/*
 * Builds a list of media locations from command-line options and picks one of them at random to
 * play. Main calls Init, which walks the arguments in order. Init sets flags, volume and
 * external-program fields, and collects entries from files, wildcard directory paths (expanded by
 * the recursive DirectoryFileList through GetDirectorys and GetFiles) and audio CD playlists. Init
 * then stores the collected list in fileHako and a random pick in audioFileName and index. Main
 * prints these in debug or verbose mode before calling Play. A play-state handler ends the process
 * with exit code 0 once a ready, stopped or media-ended state is reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using WMPLib;

namespace sWMPCui
{
    partial class Program
    {
        /// <summary>
        /// Either flag turns on the file-list and selection dump in Main; both are set only by
        /// Init.
        /// </summary>
        public bool IsDebug = false;
        public bool IsVerbose = false;

        const string strHelp0 = "/help";
        const string strHelp1 = "-help";

        const string strDebug0 = "/debug";
        const string strDebug1 = "-debug";

        const string strVerbose0 = "/verbose";
        const string strVerbose1 = "-verbose";

        const string strDirectory0 = "/d";
        const string strDirectory1 = "-d";

        const string strSubDirectory0 = "/s";
        const string strSubDirectory1 = "-s";

        const string strAudioCD0 = "/audiocd";
        const string strAudioCD1 = "-audiocd";

        const string strVolume0 = "/volume";
        const string strVolume1 = "-volume";

        const string strProgram0 = "/program";
        const string strProgram1 = "-program";

        const string strProgramArgs0 = "/programargs";
        const string strProgramArgs1 = "-programargs";

        /// <summary>
        /// Starts at 100 and is replaced only by a /volume argument that parses to an integer in
        /// 0..100.
        /// </summary>
        public int Volume = 100;
        /// <summary>
        /// Stays -1 until RandamFiles picks an entry, so Main's "Rand Value" line shows -1 only
        /// when nothing was chosen.
        /// </summary>
        public int index = -1;
        /// <summary>
        /// Filled verbatim from the argument after /program or /programargs; both stay empty when
        /// those options are absent.
        /// </summary>
        public string eProg = "";
        public string eArgs = "";

        /// <summary>
        /// Starts true and is cleared by the play-state handler on ready, stopped or media-ended.
        /// </summary>
        bool IsPlaying = true;
        /// <summary>
        /// Init must run before the dump and Play, because it fills fileHako, audioFileName and
        /// index.
        /// </summary>
        static void Main(string[] args)
        {
            Program o = new Program();
            o.Init(args);

            if( o.IsVerbose || o.IsDebug )
            {
                Console.WriteLine("------------------------------");
                if (o.fileHako != null && 0 < o.fileHako.Length)
                {
                    for (int n = 0; n < o.fileHako.Length; n++)
                    {
                        Console.WriteLine("" + n + ": " + o.fileHako[n]);
                    }
                    Console.WriteLine("total: " + o.fileHako.Length);
                }
                else
                {
                    Console.WriteLine("No Files");
                }
                Console.WriteLine("------------------------------");
            }


            // A null audioFileName means the collected list was empty, so there is no index or
            // volume to report.
            if (o.IsVerbose || o.IsDebug)
            {
                if (o.audioFileName == null)
                {
                    System.Console.WriteLine("Selected File: Null");
                }
                else
                {
                    System.Console.WriteLine("Rand Value = " + o.index);
                    System.Console.WriteLine("Selected File: " + o.audioFileName);
                    System.Console.WriteLine("       Volume: " + o.Volume);
                }
            }
            o.Play();
        }
        /// <summary>
        /// Holds every entry collected by Init in argument order, with duplicates kept; it is null
        /// only before Init runs.
        /// </summary>
        public string[] fileHako { get; private set; }
        public Program()
        {
            this.audioFileName = null;
            this.fileHako = null;
        }
        /// <summary>
        /// Parses args left to right; options that take a value consume the next argument. Unknown
        /// arguments, and values that come out of range or fail to parse, are skipped without
        /// error.
        /// </summary>
        public void Init(string[] args)
        {
            int fileNameIndex = 0;
            List<string> list = new List<string>();

            // The player object is used only by /audiocd to reach the CD drive collection.
            WindowsMediaPlayer player
                        = new WindowsMediaPlayerClass();
            if (0 != args.Length)
            {
                
                for (; fileNameIndex < args.Length; fileNameIndex++)
                {
                    // Declared inside the loop, so /s makes only its own path argument recursive;
                    // the next /d starts non-recursive again.
                    bool recursive = false;

                    // Matching is case-insensitive because the argument is lowercased, while
                    // option values are read with their original case.
                    switch (args[fileNameIndex].ToLower())
                    {
                        case strHelp0:
                        case strHelp1:
                            // Help prints usage and parsing continues, so later options still take
                            // effect.
                            usage();
                            break;
                        case strDebug0:
                        case strDebug1:
                            this.IsDebug = true;
                            break;
                        case strVerbose0:
                        case strVerbose1:
                            this.IsVerbose = true;
                            continue;
                        case strVolume0:
                        case strVolume1:
                            // The value argument is consumed even when it does not parse or is
                            // outside 0..100, so it is never treated as an option.
                            fileNameIndex++;
                            if (fileNameIndex >= args.Length)
                                break;
                            try
                            {
                                int v = int.Parse(args[fileNameIndex]);
                                if (0 <= v && v <= 100)
                                {
                                    this.Volume = v;
                                }
                            }
                            catch
                            {
                            }

                            break;
                        case strProgram0:
                        case strProgram1:
                            fileNameIndex++;
                            if (fileNameIndex >= args.Length)
                                break;
                            this.eProg = args[fileNameIndex];
                            break;
                        case strProgramArgs0:
                        case strProgramArgs1:
                            fileNameIndex++;
                            if (fileNameIndex >= args.Length)
                                break;
                            this.eArgs = args[fileNameIndex];
                            break;
                        // /s behaves like /d except that the directory walk also descends into
                        // every subdirectory.
                        case strSubDirectory0:
                        case strSubDirectory1:
                            recursive = true;
                            goto case strDirectory0;
                       

                        case strDirectory0:
                        case strDirectory1:
                            
                            fileNameIndex++;
                            if (fileNameIndex >= args.Length)
                                break;

                            // An existing file is added as given; anything else is treated as a
                            // backslash-separated pattern path.
                            if (System.IO.File.Exists(args[fileNameIndex]))
                            {
                                list.Add(args[fileNameIndex]);
                            }
                            else
                            {
                                bool stopFrg = false;
                                string[] dirs
                                    = args[fileNameIndex].Split(
                                     new char[] { '\\' },
                                    System.StringSplitOptions.None);

                                if (stopFrg)
                                {
                                    break;
                                }
                                // The last segment becomes the file filter, e.g. "C:\Music\*.mp3"
                                // splits into "C:", "Music", "*.mp3" with filter "*.mp3"; a
                                // trailing "." or ".." means no filter.
                                string sFilter = dirs[dirs.Length - 1];
                                if (sFilter == ".." || sFilter == ".")
                                {
                                    sFilter = "";
                                }
                                // Index 0 starts the walk at the first segment, from the current
                                // directory.
                                string[] hako
                                    = DirectoryFileList("", dirs, sFilter, 0, recursive);

                                list.AddRange(hako);
                            }
                            break;
                        case strAudioCD0:
                        case strAudioCD1:
                            // Each track URL from the playlist of each CD drive is appended; a
                            // null collection, drive or playlist contributes nothing.
                            IWMPCdromCollection
                                cdCol = player.cdromCollection;
                            if (null == cdCol)
                            {
                                break;
                            }

                            
                            for (int cdx = 0; cdx < cdCol.count; cdx++)
                            {
                                IWMPCdrom
                                    cd = cdCol.Item(cdx);
                                if (null == cd)
                                {
                                    continue;
                                }

                                IWMPPlaylist list1 = cd.Playlist;
                                if (list1 != null)
                                {
                                    for (int tc = 0; tc < list1.count; tc++)
                                    {
                                        IWMPMedia media = list1[tc];
                                        list.Add(media.sourceURL);
                                    }
                                }
                                

                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                // With no arguments usage is printed, and the list below ends up empty, giving a
                // null audioFileName.
                this.usage();
            }

            // Snapshots the collected entries; an empty list gives an empty array, not null.
            this.fileHako = list.ToArray();

            this.audioFileName = RandamFiles(this.fileHako);

        }
        public string audioFileName { get; private set; }
        /// <summary>
        /// Ready, stopped and media-ended clear IsPlaying, and the check below then exits. Playing
        /// and unlisted states leave the flag as it was, so they exit only if it was already
        /// cleared.
        /// </summary>
        void axWindowsMediaPlayer1_PlayStateChange(int newState)
        {
            switch (newState)
            {
                case (int)WMPPlayState.wmppsReady:  // Ready 
                    IsPlaying = false;
                    break;

                case (int)WMPPlayState.wmppsStopped:  // Stopped 
                    IsPlaying = false;
                    break;

                case (int)WMPPlayState.wmppsMediaEnded:  // MediaEnded 
                    IsPlaying = false;
                    break;

                case (int)WMPPlayState.wmppsPlaying:  // Playing 
                    break;

            }

            if (!IsPlaying)
            {
                Environment.Exit(0);
            }
        }
        /// <summary>
        /// Matches SearchPath[index] against subdirectories of path and recurses with index+1 until
        /// the segments run out. It returns matching files from the levels it reaches, with files
        /// of deeper directories listed before those of the current level. Failed directory reads
        /// give null from the helpers and simply add nothing.
        /// </summary>
        private string[] DirectoryFileList(
                string path
              , string[] SearchPath
              , string SearchFile
              , int index
              , bool SubFolder
            )
        {
            string SearchPath_b = path;

            List<string> list = new List<string>();
            string[] treeFiles = null;
            // Index 0 picks the base directory: the current directory, or a drive root when the
            // first segment is like "C:".
            if (0 == index)
            {
                SearchPath_b 
                    = System.IO.Directory.GetCurrentDirectory();
                // An empty first segment, as from a path starting with a backslash, keeps the
                // current directory as base and moves straight to the next segment.
                if (string.IsNullOrEmpty(SearchPath[0]))
                {
                    treeFiles
                        = DirectoryFileList(SearchPath_b,
                                            SearchPath,
                                            SearchFile,
                                            index + 1,
                                            SubFolder
                                            );
                    list.AddRange(treeFiles);

                    return list.ToArray();

                }
                else if (2 == SearchPath[0].Length
                    && SearchPath[0].EndsWith(":")
                    )
                {
                    // 最上位パスがドライブ指定のみか?"C:"?
                    System.IO.DriveInfo
                        driveInfo
                            = new System.IO.DriveInfo(SearchPath[0].Substring(0, 1));
                    // Resolves "C:" to that drive's root (e.g. "C:\") and continues at segment 1,
                    // so "C:" alone lists the root's files through GetFiles.
                    treeFiles
                        = DirectoryFileList(driveInfo.RootDirectory.FullName,
                            SearchPath,
                            SearchFile,
                            index + 1,
                            SubFolder
                            );
                    list.AddRange(treeFiles);
                    return list.ToArray();
                }
            }

            string[] dirs = null;
            string newSearchFile = SearchFile;
            string[] fileList = null;
            // dic_sz is the index of the last segment; earlier indices are directory names and the
            // last is the filter or a final directory.
            int dic_sz = (SearchPath.Length - 1);
            // For "C:\Music\*.mp3" at index 1, this finds "Music" under the root; the recursion
            // then reaches index 2 with filter "*.mp3".
            if (index < dic_sz)
            {
                // /some/file.jpg
                //  some is dic
                dirs = GetDirectorys(SearchPath_b, SearchPath[index]);
                // A "*" segment matches all subdirectories and also lists files matching the
                // filter at this level.
                if (null != SearchPath[index]
                    && SearchPath[index] == "*"
                    )
                {
                    fileList = GetFiles(SearchPath_b, SearchFile);
                }
            }
            else if (index == dic_sz)
            {
                if (null != SearchPath[index] && 0 < SearchPath[index].Length)
                {
                    dirs = GetDirectorys(SearchPath_b, SearchPath[index]);
                    
                    // When the last segment names directories, e.g. "/d Music", their whole
                    // contents are listed by recursing with an empty filter.
                    if (null != dirs && 0 != dirs.Length)
                    {
                        // dicが存在した時はpath、ファイルフィルタは
                        // 指定しない
                        newSearchFile = "";
                        

                    }
                    else if (SubFolder)
                    {
                        // dicが存在しない場合。
                        dirs = GetDirectorys(SearchPath_b, "");
                    }

                    


                }
                // Dot segments only select directories, so no files are listed at this level; any
                // other segment also lists files matching the filter here.
                switch (SearchPath[index])
                {
                    case "...":
                    case "..":
                    case ".":
                        break;
                    default:
                        fileList = GetFiles(SearchPath_b, SearchFile);
                        break;

                }

            }
            else
            {
               
                // Past the last segment the walk is reached only through recursion; it lists
                // filtered files here and, with /s, recurses into every subdirectory.
                if (SubFolder)
                {
                    dirs = GetDirectorys(SearchPath_b, "");
                }
                fileList = GetFiles(SearchPath_b, SearchFile);
            }

            if (null != dirs && 0 != dirs.Length)
            {
                for (int n = 0; n < dirs.Length; n++)
                {
                    // path の下位にリストのDirをセット
                    treeFiles
                        = DirectoryFileList(dirs[n],
                                            SearchPath,
                                            newSearchFile,
                                            index + 1,
                                            SubFolder
                                            );
                    // Null results from deeper levels are skipped, so the returned array is never
                    // null.
                    if (null != treeFiles && 0 < treeFiles.Length)
                    {
                        list.AddRange(treeFiles);
                    }
                }
            }
            
            if( null != fileList && 0 != fileList.Length )
                list.AddRange(fileList);

            return list.ToArray();
        }
        /// <summary>
        /// Returns the parent's full path, or the directory itself at a drive root; on any
        /// exception the input is returned unchanged.
        /// </summary>
        private string GetParentDirectory(string str)
        {
            string path = str;

            try
            {
                System.IO.DirectoryInfo Dic0 = new System.IO.DirectoryInfo(str);
                if( Dic0.Root.FullName == Dic0.FullName )
                {
                    path = Dic0.FullName;
                }
                else
                {
                    path = Dic0.Parent.FullName;
                }
            }
            catch { }
            
            return path;
        }
        /// <summary>
        /// Returns directories under path matching searchPath, or all subdirectories when it is
        /// empty; errors give null. "." gives path itself, ".." its parent and "..." the
        /// grandparent.
        /// </summary>
        private string[] GetDirectorys(string path , string searchPath )
        {
            string[] dirs = null;
            if (0 < searchPath.Length)
            {
                string SearchDir1 = path;

                switch (searchPath)
                {
                    case "...":
                        SearchDir1 = GetParentDirectory(SearchDir1);
                        // Falls through so "..." applies GetParentDirectory twice, e.g. C:\a\b\c
                        // gives C:\a.
                        goto case "..";
                    case "..":
                        SearchDir1 = GetParentDirectory(SearchDir1);
                        dirs = new string[] {
                             SearchDir1
                        };

                        break;
                    case ".":
                        dirs = new string[] { path };
                        break;
                    default:
                        try
                        {

                            dirs =
                        System.IO.Directory.GetDirectories(
                                path,
                                searchPath
                                );
                        }
                        catch (Exception e)
                        {
                            // The exception is discarded, leaving dirs null so the caller adds
                            // nothing.
                            e.ToString();
                        }

                        break;
                }
            }
            else
            {

                try
                {
                    dirs = System.IO.Directory.GetDirectories(path);
                }
                catch (Exception e)
                {
                    e.ToString();
                }

            }

            return dirs;

        }
        /// <summary>
        /// Returns files in path matching the pattern, or all files when it is empty or a drive
        /// like "C:"; errors give null.
        /// </summary>
        private string[] GetFiles(string path , string searchPath )
        {
            string[] fileList = null;
            string FilterPattern = searchPath;
            // A drive segment can arrive here as the filter when the path is only "C:", and it is
            // widened to all files.
            if (!string.IsNullOrEmpty(FilterPattern)
                && 2 == FilterPattern.Length
                && FilterPattern.EndsWith(":"))
            {
                FilterPattern = "";
            }
            if (0 < FilterPattern.Length)
            {
                try
                {
                    fileList
                       = System.IO.Directory.GetFiles(
                               path,
                               FilterPattern
                               );
                }
                catch (Exception e)
                {
                    e.ToString();
                }
            }
            else
            {
                try
                {
                    fileList
                       = System.IO.Directory.GetFiles(
                               path
                               );
                }
                catch (Exception e)
                {
                    e.ToString();
                }
            }
            return fileList;
        }
        /// <summary>
        /// Picks one entry uniformly and stores its position in the index field; a null or empty
        /// array returns null and leaves index unchanged.
        /// </summary>
        private string RandamFiles(string[] hako)
        {
            string str = null;
            if (hako != null && 0 != hako.Length)
            {

                // Next(n) returns 0..n-1, so with 5 entries index is 0 to 4 and always a valid
                // subscript.
                Random rdm = new Random();
                //0から配列数未満の整数(つまり配列の添字)を
                //ランダムで取得する
                index = rdm.Next(hako.Length);
                str = hako[index];

            }
            return str;
        }
        /// <summary>
        /// Writes program name, file version and runtime versions to standard error, and the option
        /// list to standard output.
        /// </summary>
        void usage()
        {

            System.Diagnostics.FileVersionInfo info =
                    System.Diagnostics.FileVersionInfo.GetVersionInfo
                    (
                        System.Reflection.Assembly.GetExecutingAssembly().Location
                     );


            string prgName = System.Reflection.Assembly.GetEntryAssembly().Location;
            // Keeps only the text after the last backslash, so a full path becomes the bare
            // executable name.
            string[] dirs = prgName.Split(new char[] { '\\'});

            prgName = dirs[dirs.Length - 1];

            System.Console.Error.WriteLine("" + prgName + " ver " + info.FileVersion);
            System.Console.Error.WriteLine("                            created by author@mail.example\n");


            System.Console.Error.WriteLine("" + prgName + " [options]\n");

            string ver = System.Reflection.Assembly.GetExecutingAssembly().ImageRuntimeVersion;
            System.Console.Error.WriteLine("      Compiled ver." + ver);              //コンパイルバージョン

            ver = System.Runtime.InteropServices.RuntimeEnvironment.GetSystemVersion();
            // Pointer size shows the process bitness: 4 bytes is 32-bit and 8 bytes is 64-bit; any
            // other size is printed as is.
            if (System.IntPtr.Size == 4)
                ver += "(Win32)";
            else if (System.IntPtr.Size == 8)
                ver += "(Win64)";
            else
                ver += "(IntPtr.Size=" + System.IntPtr.Size + ")";

            System.Console.Error.WriteLine("           Run ver." + ver);


            System.Console.Error.WriteLine("-----------------------------------------");

            System.Console.WriteLine("sWMPCui.exe <<OPTIONS>>");
            System.Console.WriteLine("    OPTIONS:");
            System.Console.WriteLine("    /d <<FILEorDIRECTORY>>");
            System.Console.WriteLine("    /s <<FILEorDIRECTORY>>");
            System.Console.WriteLine("    /audiocd");
            System.Console.WriteLine("    /volume 0-100");
            System.Console.WriteLine("    /debug");
            System.Console.WriteLine("    /verbose");
            System.Console.WriteLine("    /help");
            System.Console.WriteLine("    /program <ExternalProgram>>");
            System.Console.WriteLine("    /programargs <ExternalProgram Arguments>>");
        }
    }
}
