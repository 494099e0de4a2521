// Replacement for the MetroLog packages (MetroLog.Maui), which no registry here serves: the
// streaming file logger, the operator retriever through which its files are found, and the log
// controller that compresses them.
using System.IO.Compression;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MetroLog.Operators;

namespace MetroLog.MicrosoftExtensions
{
    public class FileLoggerOptions
    {
        public int RetainDays { get; set; } = 30;
        public string FolderPath { get; set; }
    }

    public static class LoggingBuilderExtensions
    {
        public static ILoggingBuilder AddStreamingFileLogger(this ILoggingBuilder builder, Action<FileLoggerOptions> configure)
        {
            var options = new FileLoggerOptions();
            configure(options);
            builder.Services.AddSingleton<ILoggerProvider>(new FileLoggerProvider(options));
            return builder;
        }
    }

    /// <summary>
    /// Writes each entry to one file a day in FolderPath; files older than RetainDays are deleted.
    /// </summary>
    class FileLoggerProvider : ILoggerProvider
    {
        readonly string _folder;

        public FileLoggerProvider(FileLoggerOptions options)
        {
            _folder = Directory.CreateDirectory(options.FolderPath).FullName;
            foreach (var file in Directory.GetFiles(_folder, "*.log").Where(f => File.GetLastWriteTime(f) < DateTime.Now.AddDays(-options.RetainDays)))
                File.Delete(file);
            LogOperatorRetriever.Instance.LogFolder = _folder;
        }

        public ILogger CreateLogger(string categoryName) => new FileLogger(this, categoryName);

        void Write(string line)
        {
            lock (this)
                File.AppendAllText(Path.Combine(_folder, $"Log - {DateTime.Now:yyyyMMdd}.log"), line + Environment.NewLine);
        }

        public void Dispose() { }

        class FileLogger(FileLoggerProvider provider, string category) : ILogger
        {
            public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

            public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) =>
                provider.Write($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}|{logLevel}|{category}|{formatter(state, exception)}{(exception == null ? "" : "|" + exception)}");
        }
    }
}

namespace MetroLog.Operators
{
    public interface ILogOperatorRetriever
    {
        string LogFolder { get; }
    }

    public class LogOperatorRetriever : ILogOperatorRetriever
    {
        public static LogOperatorRetriever Instance { get; } = new();

        public string LogFolder { get; internal set; }
    }
}

namespace MetroLog.Maui
{
    public class LogController
    {
        /// <summary>
        /// The log files in one zip, ready to read from its start.
        /// </summary>
        public Task<MemoryStream> GetCompressedLogs()
        {
            var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true))
                foreach (var file in Directory.GetFiles(LogOperatorRetriever.Instance.LogFolder, "*.log"))
                    using (var entry = zip.CreateEntry(Path.GetFileName(file)).Open())
                    using (var log = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        log.CopyTo(entry);
            stream.Position = 0;
            return Task.FromResult(stream);
        }
    }
}
