/*
 * Periodically turns plain capture files (*.dat) under the instantaneous and tests capture
 * directories into encrypted .enc files, and reports which certificates are in use. Init creates
 * the single instance and registers it as a monitor query. AddParameters wires configuration
 * callbacks into the static fields that DoWork and the constructor read. DoWork acts only when the
 * job is enabled and at least one capture certificate exists. It walks the instantaneous tree one
 * folder level deep and the tests tree four levels deep, handing each leaf folder to
 * EncryptDirectory, which calls EncryptFile for each file. Each pass records a file count and a
 * duration metric.
 */
namespace MivoRia.Hawk.Common.CaptureServer.Library
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using MivoRia.Common.Core.Configuration;
    using MivoRia.Common.Core.Extensions;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Log;
    using MivoRia.Common.Core.Monitor;
    using MivoRia.Common.Core.Threading;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Interfaces.Core;

    [SuppressMessage("Security", "CA5350:Do Not Use Weak Cryptographic Algorithms", Justification = "Must use SHA1 because it is the certificate supported by the OS key vault")]
    public class EncryptCaptureFileJob : Job, IMonitorQuery
    {
        /// <summary>
        /// Used as the name in SingletonAlreadyInitializedException when Init is called twice.
        /// </summary>
        public const string ClassName = nameof(EncryptCaptureFileJob);
        /// <summary>
        /// Metric keys come in pairs per tree: the plain key records how many files a pass
        /// encrypted, and the -span key records how long the pass took in whole seconds. Each key
        /// is sent to AddMetric together with its description.
        /// </summary>
        private const string TimeIntervalKeyEncryptCaptureInstantaneous = "encrypt-capture-instantaneous";
        private const string TimeIntervalKeyEncryptCaptureInstantaneousDescription = "This measures the #-of-encrypted instant-test capture files during encryption processing.";
        private const string TimeIntervalKeyEncryptCaptureInstantaneousSpan = "encrypt-capture-instantaneous-span";
        private const string TimeIntervalKeyEncryptCaptureInstantaneousSpanDescription = "This measures the #-of-seconds to perform the instant-test capture file encryption processing.";
        private const string TimeIntervalKeyEncryptCaptureTests = "encrypt-capture-tests";
        private const string TimeIntervalKeyEncryptCaptureTestsDescription = "This measures the #-of-encrypted scheduled-test capture files during encryption processing.";
        private const string TimeIntervalKeyEncryptCaptureTestsSpan = "encrypt-capture-tests-span";
        private const string TimeIntervalKeyEncryptCaptureTestsSpanDescription = "This measures the #-of-seconds to perform the scheduled-test capture file encryption processing.";
        private const string ParameterEnableEncryptJob = "EnableEncryptJob";
        private const string ParameterEnableEncryptJobDescription = "If set to true the \"EncryptCaptureFileJob\" will go through existing capture data and encrypt it.";
        /// <summary>
        /// Off by default, so DoWork encrypts nothing until the EnableEncryptJob parameter is set
        /// to true.
        /// </summary>
        private static readonly bool ParameterEnableEncryptJobDefault = false;
        private const string ParameterRunFrequencySeconds = "EncryptJobRunFrequency";
        private const string ParameterRunFrequencySecondsDescription = "The frequency at which \"EncryptCaptureFileJob\" will run in seconds.";
        private const int ParameterRunFrequencySecondsDefault = DateTimeUtility.SecondsPerDay;
        /// <summary>
        /// The limits carry the default of one day, a floor of five minutes' worth of seconds and a
        /// ceiling of seven days' worth for the EncryptJobRunFrequency value.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterRunFrequencySecondsLimits = new ConfigParameterIntegerLimits(ParameterRunFrequencySecondsDefault, DateTimeUtility.SecondsPerMinute * 5, DateTimeUtility.SecondsPerDay * 7);
        /// <summary>
        /// Only files matching this pattern are selected. Output files get the .enc extension, so
        /// files already encrypted are not picked up again on the next pass.
        /// </summary>
        private const string UnencryptedExtensionPattern = "*.dat";
        /// <summary>
        /// Passed to LoggerTimer.Stop together with the method name to label timing log entries.
        /// </summary>
        private const string LogFilename = "/home/serveruser/JenkinsWorkArea/Legacy/hotfix_agent_mimas_01-1/agent_ws/apps/Hawk/Common/CaptureServer/Library/EncryptCaptureFileJob.cs";

        // Public

        /// <summary>Get the singleton instance of this class.</summary>
        public static EncryptCaptureFileJob Instance => _instance;

        /// <summary>
        /// Also written as the title at the top of the monitor page.
        /// </summary>
        public string MonitorName => "encryption-certificates";

        public string MonitorDescription => "Displays the friendly names of the certificates that will be considered for encrypting and decrypting capture files.";

        // Private

        private static      bool                                _enableEncryptJob = ParameterEnableEncryptJobDefault;
        private static      EncryptCaptureFileJob               _instance;
        /// <summary>
        /// Guards Init so that two concurrent first calls cannot both create an instance.
        /// </summary>
        private static      object                              _lockObject       = new object();
        /// <summary>
        /// Holds the configured frequency so that an instance created later picks it up in its
        /// constructor.
        /// </summary>
        private static      int                                 _runFrequencySec  = ParameterRunFrequencySecondsDefault;
        /// <summary>
        /// Sample record that TestEncryption encrypts and decrypts on every monitor query. It is
        /// built once, in the static constructor.
        /// </summary>
        private static      CaptureFileData _testCaptureFileData;
        /// <summary>
        /// Assigned in Initialize. While it is null, both passes skip their metric calls.
        /// </summary>
        private             TimeIntervalMetricJob               _timeIntervalMetricJob;

        /// <summary>Static initializer</summary>
        static EncryptCaptureFileJob()
        {
            _testCaptureFileData = new CaptureFileData();
            // Every monitor query reuses this same randomized sample, so it is never rebuilt per
            // call.
            _testCaptureFileData.Randomize(CaptureFileData.GetVersionParameters(9, null));
        }

        /// <summary>Constructor.</summary>
        public EncryptCaptureFileJob()
        {
            // Uses the value last set through configuration, or the one-day default if that
            // callback has not run yet.
            RunFrequencySec = _runFrequencySec;
        }

        public static void AddParameters(ConfigParameterContainer parameters)
        {
            parameters.Add(new BoolConfigParameter(
                               ParameterEnableEncryptJob,
                               ParameterEnableEncryptJobDescription,
                               ParameterEnableEncryptJobDefault,
                               x => _enableEncryptJob = x));
            // Besides storing the value statically, the frequency setter pushes it into a live
            // instance. A changed frequency therefore applies without recreating the job.
            parameters.Add(new IntConfigParameter(
                               ParameterRunFrequencySeconds,
                               ParameterRunFrequencySecondsDescription,
                               ParameterRunFrequencySecondsLimits,
                               x =>
                               {
                                   // Before Init has run there is no instance, so only the static
                                   // value is stored and the constructor applies it later.
                                   if (_instance != null)
                                   {
                                       _instance.RunFrequencySec = x;
                                   }
                                   _runFrequencySec = x;
                               }));
        }

        /// <summary>
        /// Must be called exactly once; a second call throws SingletonAlreadyInitializedException.
        /// </summary>
        public static EncryptCaptureFileJob Init()
        {
            lock (_lockObject)
            {
                if (_instance == null)
                {
                    _instance = new EncryptCaptureFileJob();
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }
            return _instance;
        }

        /// <summary>Get list of sub-folders. Returns null on file exception.</summary>
        public static string[] GetDirectories(string path)
        {
            // Any exception, such as a missing or unreadable path, yields null. Every caller
            // treats null as zero subfolders, so a missing tree is skipped without error.
            string[] dirs = null;
            try
            {
                dirs = System.IO.Directory.GetDirectories(path);
            }
            catch (Exception)
            {
                // ignored
            }
            return dirs;
        }

        public override bool DoWork()
        {
            // The certificate store is read on every run. With no matching certificate, no file is
            // touched and plain files stay in place until one is installed. Instantaneous files
            // are processed before test files, and the method returns true either way.
            if (_enableEncryptJob &&
                (EncryptedCaptureFileData.GetAllCaptureCertificates()?.Count ?? 0) > 0)
            {
                DoEncryptCaptureInstantaneousFiles();
                DoEncryptCaptureTestFiles();
            }
            return true;
        }

        public string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            HtmlWriter output = new HtmlWriter();
            // The page is always HTML; this value only selects the style of the title.
            var format = MonitorFormat.Html;

            output.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, MonitorName));

            (List<System.Security.Cryptography.X509Certificates.X509Certificate2> certs, System.Security.Cryptography.X509Certificates.X509Certificate2 encryptCert, string testResult) = TestEncryption();
            // A null or empty message means the sample round trip succeeded.
            bool hasTestResultError = !string.IsNullOrEmpty(testResult);

            if (certs.Any())
            {
                var count = certs.Count;
                // One row per certificate. Is-Active is Y only for the certificate
                // GetEncryptionCertificate chose, which is the one with the latest NotAfter.
                // Can-Encrypt shows the same value on every row, because a single round trip is
                // made for the whole store.
                output.Table().
                    Tr().Th("Friendly-Name").Th("Not-After-Time").Th("Is-Active?").Th("Can-Encrypt?").TrEnd();
                for (int index = 0; index < count; ++index)
                {
                    var cert = certs[index];
                    output.Tr().
                        Td(cert.FriendlyName).Td(cert.NotAfter.GetString(DateTimeUtility.Format.TimeWithSeconds)).Td(cert.Equals(encryptCert) ? "Y" : "N").
                        Td(hasTestResultError ? "N (" + testResult + ")" : "Y").
                        TrEnd();
                }
                output.TableEnd();
            }
            else
            {
                var msg = "No encryption certificates available.";
                // Any round-trip error is appended after the fixed message.
                if (hasTestResultError)
                {
                    msg = msg + " Error: " + testResult;
                }
                output.Span(msg);
            }

            return output.BodyEndHtmlEnd().ToString();
        }

        /// <summary>
        /// Perform custom, derived-class work to start/initialize the job.
        /// </summary>
        protected override void Initialize()
        {
            // The metric job singleton is cached here; if it is null at this point, the metrics of
            // later passes are not recorded.
            _timeIntervalMetricJob = TimeIntervalMetricJob.Instance;
            base.Initialize();
        }

        /// <summary>
        /// Encrypt all of the capture instantaneous files.
        /// </summary>
        private void DoEncryptCaptureInstantaneousFiles()
        {
            // The timer starts here. Its start time stamps both metrics, and its Span after Stop
            // gives the duration, truncated by the long cast: a 12.9 s pass records 12.
            LoggerTimer loggerTimer = new LoggerTimer(Log);
            DateTime startTimeUtc = loggerTimer.UtcStartTime;
            int countFilesDone = 0;

            // Process instantaneous capture files
            var dirBase = FileUtility.ConcatenateDirectoryAndFile(CaptureServerUtility.DirectoryInstantaneous, "divisions");
            var dirDivisions = GetDirectories(dirBase);
            for (int index1 = 0, count1 = dirDivisions != null ? dirDivisions.Length : 0; index1 < count1; ++index1)
            {
                var dirDivision = dirDivisions[index1];
                countFilesDone += EncryptDirectory(dirDivision);
            }

            loggerTimer.Stop(LogFilename, "DoEncryptCaptureInstantaneousFiles");
            if (_timeIntervalMetricJob != null)
            {
                // Counts only the files EncryptDirectory reported as encrypted.
                _timeIntervalMetricJob.AddMetric(TimeIntervalKeyEncryptCaptureInstantaneous, startTimeUtc, 0, true, countFilesDone, false, null, null, TimeIntervalKeyEncryptCaptureInstantaneousDescription);
                _timeIntervalMetricJob.AddMetric(TimeIntervalKeyEncryptCaptureInstantaneousSpan, startTimeUtc, 0, true, (long)loggerTimer.Span.TotalSeconds, false, null, null, TimeIntervalKeyEncryptCaptureInstantaneousSpanDescription);
            }
        }

        /// <summary>
        /// Encrypt all of the capture test files.
        /// </summary>
        private void DoEncryptCaptureTestFiles()
        {
            LoggerTimer loggerTimer = new LoggerTimer(Log);
            DateTime startTimeUtc = loggerTimer.UtcStartTime;
            int countFilesEncrypted = 0;

            // Process all tests
            var dirBaseTest = FileUtility.ConcatenateDirectoryAndFile(CaptureServerUtility.DirectoryTests, "divisions");
            var dirDivisions = GetDirectories(dirBaseTest);
            for (int index1 = 0, count1 = dirDivisions != null ? dirDivisions.Length : 0; index1 < count1; ++index1)
            {
                var dirDivision = dirDivisions[index1];
                // The counter is passed by ref so every division adds to one running total.
                DoEncryptCaptureDivisionTests(dirDivision, ref countFilesEncrypted);
            }

            loggerTimer.Stop(LogFilename, "DoEncryptCaptureTestFiles");
            if (_timeIntervalMetricJob != null)
            {
                _timeIntervalMetricJob.AddMetric(TimeIntervalKeyEncryptCaptureTests, startTimeUtc, 0, true, countFilesEncrypted, false, null, null, TimeIntervalKeyEncryptCaptureTestsDescription);
                _timeIntervalMetricJob.AddMetric(TimeIntervalKeyEncryptCaptureTestsSpan, startTimeUtc, 0, true, (long)loggerTimer.Span.TotalSeconds, false, null, null, TimeIntervalKeyEncryptCaptureTestsSpanDescription);
            }
        }

        /// <summary>
        /// Sends the static sample through Encrypt, Write, Read and Decrypt entirely in memory, so
        /// both serialization and the certificate store are exercised. Returns the sorted capture
        /// certificates, the certificate Encrypt would choose, and either null on success or the
        /// exception message on failure.
        /// </summary>
        private (List<System.Security.Cryptography.X509Certificates.X509Certificate2>, System.Security.Cryptography.X509Certificates.X509Certificate2, string) TestEncryption()
        {
            List<System.Security.Cryptography.X509Certificates.X509Certificate2> certs = EncryptedCaptureFileData.GetAllCaptureCertificates();
            System.Security.Cryptography.X509Certificates.X509Certificate2 encryptCert = EncryptedCaptureFileData.GetEncryptionCertificate();
            string testResult = null;
            try
            {
                var encryptedData = new EncryptedCaptureFileData();
                encryptedData.Encrypt(_testCaptureFileData);

                // First serialize the encrypt to a memory stream
                System.IO.MemoryStream writeStream = new System.IO.MemoryStream();
                System.IO.BinaryWriter writer = new System.IO.BinaryWriter(writeStream);
                encryptedData.Write(writer);

                // The decrypt now from the memory stream
                encryptedData = new EncryptedCaptureFileData();
                using (var reader = new System.IO.BinaryReader(new System.IO.MemoryStream(writeStream.ToArray())))
                {
                    encryptedData.Read(reader);
                }
                encryptedData.Decrypt();
            }
            catch (Exception exception)
            {
                testResult = exception.Message ?? "Could not encrypt/decrpyt.";
            }
            return (certs, encryptCert, testResult);
        }
        /// <summary>
        /// Encrypt all of the capture files found below the given division folder.
        /// </summary>
        public void DoEncryptCaptureDivisionTests(string dirDivision, ref int countFilesEncrypted)
        {
            var dirOrganizations = GetDirectories(dirDivision);
            for (int index2 = 0, count2 = dirOrganizations != null ? dirOrganizations.Length : 0; index2 < count2; ++index2)
            {
                var dirOrganization = dirOrganizations[index2];
                var dirAppIds = GetDirectories(dirOrganization);
                for (int index3 = 0, count3 = dirAppIds != null ? dirAppIds.Length : 0; index3 < count3; ++index3)
                {
                    var dirAppId = dirAppIds[index3];
                    var dirDates = GetDirectories(dirAppId);
                    for (int index4 = 0, count4 = dirDates != null ? dirDates.Length : 0; index4 < count4; ++index4)
                    {
                        var dirDate = dirDates[index4];
                        countFilesEncrypted += EncryptDirectory(dirDate);
                    }
                }
            }
        }

        /// <summary>
        /// Encrypt all of the files found in the given folder.
        /// </summary>
        private int EncryptDirectory(string directory)
        {
            int cntEncrypted = 0;
            // Unlike GetDirectories, the file listing is not guarded, so an exception here
            // propagates out of the whole pass.
            var dataFiles = System.IO.Directory.GetFiles(directory, UnencryptedExtensionPattern);
            for (int indexFile = 0, countFile = dataFiles.Length; indexFile < countFile; ++indexFile)
            {
                var filePathOld = dataFiles[indexFile];
                // For example, a/b/123.dat becomes a/b/123.enc.
                var filePathNew = System.IO.Path.ChangeExtension(filePathOld, "enc");
                if (EncryptFile(filePathOld, filePathNew))
                {
                    ++cntEncrypted;
                }
            }
            return cntEncrypted;
        }

        /// <summary>
        /// Writes &lt;new&gt;.tmp first, copies it onto the final name, then deletes the temporary
        /// file and the original, so the .dat is removed only after the .enc copy exists. Returns
        /// false only when Encrypt fails, in which case nothing is written. It returns true when
        /// the source no longer exists.
        /// </summary>
        private bool EncryptFile(string filePathOld, string filePathNew)
        {
            var filePathTemp = filePathNew + ".tmp";
            if (System.IO.File.Exists(filePathOld))
            {
                var bytes = System.IO.File.ReadAllBytes(filePathOld);
                // A new object for each file gets its own symmetric key and IV, and the
                // RSA-wrapped key is stored in the file alongside the ciphertext.
                var captureFileData = new EncryptedCaptureFileData();
                if (!captureFileData.Encrypt(bytes))
                {
                    return false;
                }
                using (var writeStream = new System.IO.FileStream(filePathTemp, System.IO.FileMode.Create))
                {
                    using (var writer = new System.IO.BinaryWriter(writeStream))
                    {
                        captureFileData.Write(writer);
                    }

                    // Disposing the BinaryWriter also closed the FileStream, so the temporary file
                    // is complete before it is copied.
                    FileUtility.Copy(filePathTemp, filePathNew, true, Log);
                    FileUtility.DeleteSafe(filePathTemp);
                    
                    FileUtility.DeleteSafe(filePathOld);
                }
            }
            return true;
        }

    }
}
