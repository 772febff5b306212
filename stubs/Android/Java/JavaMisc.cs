// Part of the Android host stand-in: Java.IO, Java.Util, Java.Net, Java.Lang.Runtime/Process/JavaSystem.
using System;
using System.IO;
using System.Linq;
using Android.Runtime;

namespace Java.IO
{
    public interface ISerializable : IJavaObject
    {
    }

    public interface ICloseable : IJavaObject
    {
        void Close();
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException() { }
        public FileNotFoundException(string message) : base(message) { }
    }

    /// <summary>A path on this machine's file system (the app's own folders live in the host's data folder).</summary>
    public class File : Java.Lang.Object, ISerializable
    {
        public File(string pathname)
        {
            Path = pathname ?? throw new ArgumentNullException(nameof(pathname));
        }

        public File(string parent, string child)
        {
            Path = parent == null ? child : System.IO.Path.Combine(parent, child);
        }

        public File(File parent, string child)
            : this(parent?.Path, child)
        {
        }

        public static readonly string Separator = "/";

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public string CanonicalPath => AbsolutePath;

        public File AbsoluteFile => new File(AbsolutePath);

        public string Name => System.IO.Path.GetFileName(Path.TrimEnd('/'));

        /// <summary>
        /// Parent is taken from the absolute path, so a bare name such as "a.txt" gets the working
        /// folder; Java gives null for it.
        /// </summary>
        public string Parent => System.IO.Path.GetDirectoryName(AbsolutePath);

        public File ParentFile => Parent == null ? null : new File(Parent);

        public bool IsDirectory => Directory.Exists(Path);

        public bool IsFile => System.IO.File.Exists(Path);

        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

        /// <summary>
        /// Read and write access is not checked: both answer true for anything that exists, unlike
        /// Java.
        /// </summary>
        public bool CanRead() => Exists();

        public bool CanWrite() => Exists();

        public long Length() => System.IO.File.Exists(Path) ? new FileInfo(Path).Length : 0;

        public long LastModified() => Exists() ? new DateTimeOffset(System.IO.File.GetLastWriteTimeUtc(Path)).ToUnixTimeMilliseconds() : 0;

        public bool Mkdir()
        {
            if (Exists() || !Directory.Exists(Parent ?? ""))
            {
                return false;
            }
            Directory.CreateDirectory(Path);
            return true;
        }

        public bool Mkdirs()
        {
            if (Exists())
            {
                return false;
            }
            Directory.CreateDirectory(Path);
            return true;
        }

        public bool CreateNewFile()
        {
            if (Exists())
            {
                return false;
            }
            System.IO.File.WriteAllBytes(Path, new byte[0]);
            return true;
        }

        public bool Delete()
        {
            if (System.IO.File.Exists(Path))
            {
                System.IO.File.Delete(Path);
                return true;
            }
            if (Directory.Exists(Path) && !Directory.EnumerateFileSystemEntries(Path).Any())
            {
                Directory.Delete(Path);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only files are moved; a directory gives false here, though Java can rename one.
        /// </summary>
        public bool RenameTo(File dest)
        {
            if (!System.IO.File.Exists(Path))
            {
                return false;
            }
            System.IO.File.Move(Path, dest.Path, true);
            return true;
        }

        public string[] List() => IsDirectory ? Directory.GetFileSystemEntries(Path).Select(System.IO.Path.GetFileName).ToArray() : null;

        public File[] ListFiles() => IsDirectory ? Directory.GetFileSystemEntries(Path).Select(p => new File(p)).ToArray() : null;

        public static File CreateTempFile(string prefix, string suffix, File directory)
        {
            var dir = directory?.Path ?? System.IO.Path.GetTempPath();
            Directory.CreateDirectory(dir);
            var path = System.IO.Path.Combine(dir, prefix + Guid.NewGuid().ToString("N").Substring(0, 12) + (suffix ?? ".tmp"));
            System.IO.File.WriteAllBytes(path, new byte[0]);
            return new File(path);
        }

        public override string ToString() => Path;

        /// <summary>
        /// Files count as equal when their absolute paths match, so "a" and its full path are equal
        /// here; Java compares the path strings as given.
        /// </summary>
        public override bool Equals(object obj) => obj is File f && f.AbsolutePath == AbsolutePath;

        public override int GetHashCode() => AbsolutePath.GetHashCode();
    }

    public class Reader : Java.Lang.Object, ICloseable
    {
        public virtual void Close()
        {
        }
    }

    public class InputStreamReader : Reader
    {
        public InputStreamReader(Stream input)
        {
            Reader = new StreamReader(input ?? Stream.Null);
        }

        internal StreamReader Reader { get; }

        public override void Close() => Reader.Dispose();
    }

    public class BufferedReader : Reader
    {
        private readonly TextReader reader;

        public BufferedReader(Reader input)
        {
            // Any reader other than these two yields an empty reader, so ReadLine gives null at
            // once.
            reader = (input as InputStreamReader)?.Reader ?? (input as BufferedReader)?.reader ?? TextReader.Null;
        }

        public string ReadLine() => reader.ReadLine();

        public override void Close() => reader.Dispose();
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        private readonly System.Globalization.CultureInfo culture;

        public Locale(string language)
            : this(language, "")
        {
        }

        public Locale(string language, string country)
        {
            Language = language ?? "";
            Country = country ?? "";
            try
            {
                culture = new System.Globalization.CultureInfo(Country.Length == 0 ? Language : Language + "-" + Country);
            }
            catch (System.Globalization.CultureNotFoundException)
            {
                culture = System.Globalization.CultureInfo.InvariantCulture;
            }
        }

        /// <summary>en-US on the stand-in phone.</summary>
        public static Locale Default { get; set; } = new Locale("en", "US");

        public static readonly Locale Us = new Locale("en", "US");
        public static readonly Locale English = new Locale("en");
        public static readonly Locale Root = new Locale("");

        public string Language { get; }

        public string Country { get; }

        public string DisplayName => culture.EnglishName;

        public string DisplayLanguage => culture.TwoLetterISOLanguageName.Length == 0 ? "" : new System.Globalization.CultureInfo(Language).EnglishName;

        /// <summary>The three-letter country code (ISO 3166 alpha-3).</summary>
        public string ISO3Country => Country.Length == 0 ? "" : new System.Globalization.RegionInfo(Country).ThreeLetterISORegionName;

        public string ISO3Language => culture.ThreeLetterISOLanguageName;

        public string ToLanguageTag() => Country.Length == 0 ? Language : Language + "-" + Country;

        public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;
    }

    public class UUID : Java.Lang.Object
    {
        private readonly Guid guid;

        private UUID(Guid guid)
        {
            this.guid = guid;
        }

        public static UUID RandomUUID() => new UUID(Guid.NewGuid());

        public override string ToString() => guid.ToString();
    }
}

namespace Java.Net
{
    public class URL : Java.Lang.Object
    {
        private readonly Uri uri;

        public URL(string spec)
        {
            if (!Uri.TryCreate(spec, UriKind.Absolute, out uri))
            {
                throw new MalformedURLException("no protocol: " + spec);
            }
        }

        public string Host => uri.Host;

        public string Protocol => uri.Scheme;

        public string Path => uri.AbsolutePath;

        /// <summary>
        /// A URL with no query gives an empty string here, where Java gives null.
        /// </summary>
        public string Query => uri.Query.TrimStart('?');

        public int Port => uri.IsDefaultPort ? -1 : uri.Port;

        public override string ToString() => uri.ToString();
    }

    public class MalformedURLException : Java.IO.IOException
    {
        public MalformedURLException(string message) : base(message) { }
    }
}

namespace Java.Lang
{
    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        public static long NanoTime() => System.Diagnostics.Stopwatch.GetTimestamp() * (1_000_000_000L / System.Diagnostics.Stopwatch.Frequency);

        /// <summary>
        /// Only line.separator is known; every other property gives null, unlike Java.
        /// </summary>
        public static string GetProperty(string key) => key == "line.separator" ? "\n" : null;

        public static void Gc() => GC.Collect();

        /// <summary>Ends the app's process at once (the host drops its activities, services and receivers); nothing after it runs.</summary>
        public static void Exit(int status) => AndroidHost.Current?.EndOwnProcess();

        public static void RunFinalizersOnExit(bool value)
        {
        }
    }

    public class Runtime : Object
    {
        private static readonly Runtime instance = new Runtime();

        public static Runtime GetRuntime() => instance;

        /// <summary>
        /// A fixed 512 MB, not the limit of a real heap.
        /// </summary>
        public long MaxMemory() => 512L * 1024 * 1024;

        public long TotalMemory() => GC.GetTotalMemory(false);

        public long FreeMemory() => Math.Max(0, MaxMemory() - TotalMemory());

        public int AvailableProcessors() => Environment.ProcessorCount;

        /// <summary>Starts a program on the host; a missing program throws Java.IO.IOException, as on a phone.</summary>
        public Process Exec(string[] cmdarray)
        {
            // The program must be given as an existing path; there is no search of PATH as Java
            // does.
            if (cmdarray == null || cmdarray.Length == 0 || !System.IO.File.Exists(cmdarray[0]))
            {
                throw new Java.IO.IOException("Cannot run program \"" + cmdarray?.FirstOrDefault() + "\": error=2, No such file or directory");
            }
            var info = new System.Diagnostics.ProcessStartInfo(cmdarray[0]) { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (var arg in cmdarray.Skip(1))
            {
                info.ArgumentList.Add(arg);
            }
            try
            {
                return new Process(System.Diagnostics.Process.Start(info));
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                throw new Java.IO.IOException(e.Message);
            }
        }

        public Process Exec(string command) => Exec(command.Split(' ', StringSplitOptions.RemoveEmptyEntries));
    }

    public class Process : Object
    {
        private readonly System.Diagnostics.Process process;

        internal Process(System.Diagnostics.Process process)
        {
            this.process = process;
        }

        public System.IO.Stream InputStream => process.StandardOutput.BaseStream;

        public int WaitFor()
        {
            process.WaitForExit();
            return process.ExitCode;
        }

        public int ExitValue() => process.ExitCode;

        public void Destroy()
        {
            try
            {
                if (!process.HasExited)
                {
                    process.Kill();
                }
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
