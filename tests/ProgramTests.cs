/*
 * Each test starts the built sWMPCui.exe as a child process under mono and captures its exit code,
 * standard output and standard error. It then checks three things in that text: the numbered
 * listing, the "Selected File" line, and the line the WMPLib player writes to standard error when
 * asked to play. xUnit makes a new instance for every test, so each test gets its own folder tree
 * from the constructor, and Dispose deletes it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace sWMPCui.Tests
{
    /// <summary>
    /// Runs the built sWMPCui.exe under mono, as its users do, in a temporary folder holding
    /// music/a.mp3, music/b.mp3, music/c.txt and music/sub/d.mp3.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// The "N" form of the GUID has no hyphens, and a new one per instance keeps tests that run
        /// in parallel out of each other's files.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "sWMPCui-" + Guid.NewGuid().ToString("N"));

        public ProgramTests()
        {
            foreach (string file in new[] { "music/a.mp3", "music/b.mp3", "music/c.txt", "music/sub/d.mp3" })
            {
                this.Make(file);
            }
        }

        public void Dispose()
        {
            // The recursive delete also removes what single tests add, such as cd1, show.sh or
            // top.ogg.
            Directory.Delete(this.root, true);
        }

        string Full(string relative)
        {
            return Path.Combine(this.root, relative);
        }

        /// <summary>
        /// The parent folders are created first because File.WriteAllText fails when the folder is
        /// missing. The files stay empty, since the player here only checks that a file exists.
        /// </summary>
        void Make(string relative)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(this.Full(relative)));
            File.WriteAllText(this.Full(relative), "");
        }

        class Run
        {
            public int ExitCode;
            public string Out;
            public string Err;

            // The files of the /verbose or /debug listing, in name order.
            public string[] Listing
            {
                get
                {
                    // The sort makes the comparison independent of the order the program prints
                    // in; for example, lines "0: …/b.mp3" and "1: …/a.mp3" become [a, b].
                    return Regex.Matches(this.Out, @"^\d+: (.*)$", RegexOptions.Multiline)
                        .Cast<Match>().Select(m => m.Groups[1].Value).OrderBy(f => f, StringComparer.Ordinal).ToArray();
                }
            }

            public string Selected
            {
                get { return Regex.Match(this.Out, @"^Selected File: (.*)$", RegexOptions.Multiline).Groups[1].Value; }
            }

            // What the WMPLib stand-in was told to play, or null.
            public Match Played
            {
                get
                {
                    Match m = Regex.Match(this.Err, @"^WMPLib stand-in: playing (.*) at volume (\d+)$", RegexOptions.Multiline);
                    // Returning null instead of a failed Match lets tests use Assert.Null when
                    // nothing was played.
                    return m.Success ? m : null;
                }
            }
        }

        Run Start(string folder, string cdrom, params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sWMPCui.exe");
            // Each argument is quoted, so a pattern with backslashes or a value with a space, like
            // "show.sh first", reaches the program as one argument.
            ProcessStartInfo info = new ProcessStartInfo(
                "mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
            info.WorkingDirectory = this.Full(folder);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            // Removing the inherited variable means only the cdrom parameter decides the drives;
            // with null there are none.
            info.EnvironmentVariables.Remove("WMPLIB_CDROM");
            if (cdrom != null)
            {
                info.EnvironmentVariables["WMPLIB_CDROM"] = cdrom;
            }
            using (Process process = Process.Start(info))
            {
                // Standard error is drained in the background while standard output is read.
                // Reading the two one after the other could deadlock once the child filled the
                // unread pipe.
                var err = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                // A 30 second limit makes the test fail instead of hanging if playback never ends
                // the process.
                Assert.True(process.WaitForExit(30000));
                return new Run { ExitCode = process.ExitCode, Out = output, Err = err.Result };
            }
        }

        [Theory]
        [InlineData(new object[] { new string[0] })]
        [InlineData(new object[] { new[] { "/help" } })]
        public void HelpOrNoArgumentPrintsOptionsAndVersion(string[] args)
        {
            Run run = this.Start(".", null, args);
            Assert.Contains("sWMPCui.exe <<OPTIONS>>", run.Out);
            Assert.Contains("/programargs <ExternalProgram Arguments>>", run.Out);
            Assert.Contains("sWMPCui.exe ver ", run.Err);
            Assert.Null(run.Played);
            Assert.Equal(0, run.ExitCode);
        }

        [Fact]
        public void DirectoryPatternListsExactlyTheMatchingFiles()
        {
            Run run = this.Start(".", null, "/verbose", "/d", @"music\*.mp3");
            // c.txt is left out by its extension, and sub/d.mp3 because /d does not descend;
            // matches are listed as full paths.
            Assert.Equal(new[] { this.Full("music/a.mp3"), this.Full("music/b.mp3") }, run.Listing);
            Assert.Contains(run.Selected, run.Listing);
        }

        [Fact]
        public void SubDirectoryPatternAlsoFindsFilesInSubfolders()
        {
            Run run = this.Start(".", null, "/verbose", "/s", @"music\*.mp3");
            Assert.Equal(new[] { this.Full("music/a.mp3"), this.Full("music/b.mp3"), this.Full("music/sub/d.mp3") }, run.Listing);
        }

        [Fact]
        public void AudioCdListsTheTracksOfEveryDrive()
        {
            this.Make("cd1/01.wav");
            this.Make("cd2/01.wav");
            // Two folders joined by the path separator make two drives, each with one track.
            Run run = this.Start(".", this.Full("cd1") + Path.PathSeparator + this.Full("cd2"), "/verbose", "/audiocd");
            Assert.Equal(new[] { this.Full("cd1/01.wav"), this.Full("cd2/01.wav") }, run.Listing);
        }

        [Fact]
        public void PlaysTheSelectedFileAndExitsWhenPlaybackEnds()
        {
            Run run = this.Start(".", null, "/verbose", "/d", @"music\*.mp3");
            // Group 1 holds the path handed to the player; it must equal the selected file.
            Assert.Equal(run.Selected, run.Played.Groups[1].Value);
            Assert.Equal(0, run.ExitCode);
        }

        [Theory]
        [InlineData("40", "40")]
        [InlineData("loud", "100")]
        [InlineData("101", "100")]
        public void VolumeReachesThePlayerOnlyWhenItIsFrom0To100(string volume, string played)
        {
            // Group 2 holds the volume; "loud" and "101" both end up as 100 rather than reaching
            // the player.
            Run run = this.Start(".", null, "/volume", volume, "/d", "music/a.mp3");
            Assert.Equal(played, run.Played.Groups[2].Value);
        }

        [Fact]
        public void ProgramOpensTheSelectedFileInsteadOfThePlayer()
        {
            // The script prints each argument in brackets, so "[first][path]" shows the
            // /programargs words come before the quoted file.
            File.WriteAllText(this.Full("show.sh"), "printf '[%s]' \"$@\"\n");
            Run run = this.Start(".", null, "/verbose", "/program", "/bin/sh", "/programargs", this.Full("show.sh") + " first", "/d", @"music\*.mp3");
            Assert.Contains("[first][" + run.Selected + "]", run.Out);
            Assert.Null(run.Played);
            Assert.Equal(0, run.ExitCode);
        }

        [Fact]
        public void NothingFoundPlaysNothingAndExitsZero()
        {
            Run run = this.Start(".", null, "/verbose", "/d", "nowhere");
            Assert.Contains("No Files", run.Out);
            Assert.Contains("Selected File: Null", run.Out);
            Assert.Null(run.Played);
            Assert.Equal(0, run.ExitCode);
        }

        [Fact]
        public void StarSegmentDescendsAndGathersTheFilesAtItsOwnLevel()
        {
            Run run = this.Start(".", null, "/verbose", "/d", @"music\*\*.mp3");
            Assert.Equal(new[] { this.Full("music/a.mp3"), this.Full("music/b.mp3"), this.Full("music/sub/d.mp3") }, run.Listing);
        }

        [Theory]
        [InlineData(".", new[] { "music/sub/d.mp3" })]
        [InlineData("..", new[] { "music/a.mp3", "music/b.mp3", "music/c.txt" })]
        [InlineData("...", new[] { "top.ogg" })]
        public void DotFormsNameFoldersWhoseFilesAreAllTaken(string pattern, string[] expected)
        {
            this.Make("top.ogg");
            // Working in music/sub, "." names that folder, ".." names music and "..." names the
            // root, which holds only top.ogg as a file.
            Run run = this.Start("music/sub", null, "/verbose", "/d", pattern);
            Assert.Equal(expected.Select(this.Full), run.Listing);
        }

        [Fact]
        public void PathOfAnExistingFileIsTakenAsItIs()
        {
            Run run = this.Start(".", null, "/verbose", "/d", "music/a.mp3");
            // An existing file is listed as the relative path given, not made full like pattern
            // matches.
            Assert.Equal(new[] { "music/a.mp3" }, run.Listing);
        }

        [Fact]
        public void ListingIsPrintedOnlyWithVerboseOrDebug()
        {
            // Without /verbose or /debug, standard output stays completely empty.
            Assert.Equal("", this.Start(".", null, "/d", "music/a.mp3").Out);
            Assert.Equal(new[] { "music/a.mp3" }, this.Start(".", null, "/debug", "/d", "music/a.mp3").Listing);
        }
    }
}
