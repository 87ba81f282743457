/*
 * Runs a command-line tool that encrypts or decrypts data taken from a file, a command-line string
 * or a registry subkey, and writes the result to a file or a registry subkey. The private
 * constructor registers every parameter with a shared configuration container and then reads their
 * values. The properties read and write those values by name. Main checks which inputs were given,
 * exiting with code 1 or 2 when they are unusable, configures an EncryptUtility, derives default
 * key and output file names, logs the parameters with secret values redacted, and then does the
 * work. Exceptions thrown during that work are logged and end the process with exit code 1.
 */
using System;
using System.Globalization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Install;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace EncryptTool
{
   /// <summary>
   /// This console application encrypts and decrypts data.
   /// </summary>
   internal class Program
   {
      /// <summary>
      /// Passed to FileUtility.AddParameters as the tool's working directory.
      /// </summary>
      private const string CurrentWorkingDir = "/var/meldalor/hawk/syntheticnode/tools/encryptool";
      private const string ParamDecrypt = "Decrypt";
      private const string ParamDecryptDescription = "The flag to specify whether or not to decrypt the input file.";
      private const string ParamEncryptKeySize = "Keysize";
      private const string ParamEncryptKeySizeDescription = "The encryption key-size (in bits), which is limitied based on the type of encryption.\r\nIf an invalid size is used, it'll automatically choose the highest available key-size for the given type.";
      private const string ParamEncryptType = "Type";
      private const string ParamInputData = "In";
      private const string ParamInputDataDescription = "The input-data to encrypt/decrypt.  For decryption, the input data must be in a hexadecimal format.";
      private const string ParamInputFile = "Infile";
      private const string ParamInputFileDescription = "The input-file to encrypt/decrypt.";
      private const string ParamInputRegKey = "Inreg";
      private const string ParamInputRegKeyDescription = "The input registry subkey from which to read decrypted data. Only valid with the Decrypt parameter.";
      private const string ParamKeyData = "Key";
      private const string ParamKeyDataDescription = "The private, hexa-decimal, encypted key-data.";
      private const string ParamKeyFile = "Keyfile";
      private const string ParamKeyFileDescription = "The private, encryption key-file.";
      private const string ParamKeyFilePublic = "KeyfilePublic";
      private const string ParamKeyFilePublicDescription = "The public, encryption key-file (only applies for asymmetric encryption).";
      private const string ParamKeyHmacData = "KeyHmac";
      private const string ParamKeyHmacDataDescription = "The HMAC key data.";
      private const string ParamOutputFile = "Outfile";
      private const string ParamOutputFileDescription = "The output (encrypted/decrypted) file.\r\nFor encryption, this will default to the key-file with the '.key' extension replaced by '.dat'.\r\nFor decryption, this will default to the input-file with a '.decrypt' extension.";
      private const string ParamOutputRegKey = "Outreg";
      private const string ParamOutputRegKeyDescription = "The output registry subkey under the master registry HKEY_LOCAL_MACHINE\\SOFTWARE\\meldaLor\\Security subkey to which encrypted data will be written.";
      /// <summary>
      /// Gives null a string type, so each ConfigParameter construction below picks the overload
      /// taking a string default; a bare null literal could match more than one reference-typed
      /// overload.
      /// </summary>
      private const string NullString = null;
      private const string SecurityHklmRegistrySubkey = "SOFTWARE\\meldaLor\\Security";
      /// <summary>
      /// The user-supplied subkey name is placed under the root above with String.Format, so
      /// "Outreg X" addresses HKLM\&lt;root&gt;\X.
      /// </summary>
      private const string SecurityHklmRegistrySubkeyFormat = "SOFTWARE\\meldaLor\\Security\\{0}";
      /// <summary>
      /// Names of the two values under that subkey that hold the ciphertext and the key bytes, for
      /// both reading and writing.
      /// </summary>
      private const string SecurityRegSubKeyDataValueName = "Data";
      private const string SecurityRegSubKeyKeyValueName = "Key";

      /// <summary>
      /// Built once when the type is initialized, so the help text lists exactly the type strings
      /// EncryptUtility accepts.
      /// </summary>
      private static readonly string ParamEncryptTypeDescription = String.Concat(
         "The encryption type, which must be one of the following strings:\r\n",
         String.Join(", ", EncryptUtility.GetEncryptChoices()));

      private ConfigParameterContainer _parameters;

      public ConfigParameterContainer Parameters
      {
         get { return _parameters; }
      }

      /// <summary>
      /// The properties below go through the container by parameter name. The setters let Main
      /// write derived values back, so the parameter log reflects the values actually used.
      /// </summary>
      public bool Decrypt
      {
         get { return _parameters[ParamDecrypt].ValueBool; }
      }

      public int EncryptKeySize
      {
         get { return _parameters[ParamEncryptKeySize].ValueInt; }
         set { _parameters[ParamEncryptKeySize].Value = value; }
      }

      public string EncryptType
      {
         get { return _parameters[ParamEncryptType].ValueString; }
      }

      public string InputData
      {
         get { return _parameters[ParamInputData].ValueString; }
         set { _parameters[ParamInputData].Value = value; }
      }

      public string InputFile
      {
         get { return _parameters[ParamInputFile].ValueString; }
      }

      public string InputRegKey
      {
         get { return _parameters[ParamInputRegKey].ValueString; }
      }

      public string KeyData
      {
         get { return _parameters[ParamKeyData].ValueString; }
      }

      public string KeyFile
      {
         get { return _parameters[ParamKeyFile].ValueString; }
         set { _parameters[ParamKeyFile].Value = value; }
      }

      public string KeyFilePublic
      {
         get { return _parameters[ParamKeyFilePublic].ValueString; }
         set { _parameters[ParamKeyFilePublic].Value = value; }
      }

      public string KeyHmacData
      {
         get { return _parameters[ParamKeyHmacData].ValueString; }
      }

      public string OutFile
      {
         get { return _parameters[ParamOutputFile].ValueString; }
         set { _parameters[ParamOutputFile].Value = value; }
      }

      public string OutRegKey
      {
         get { return _parameters[ParamOutputRegKey].ValueString; }
      }

      private Program()
      {
         // The logger singleton is created first so it can be attached to the parameter container
         // before configuration is applied.
         Logger log = LoggerSingleton.Init(
            LoggerOptions.Console | LoggerOptions.FileSingleton);
         _parameters = ConfigParameterContainerSingleton.Init(
            ProcessUtility.ApplicationDescription,
            ConfigParameterContainer.Options.UseDefaultConfigDialog |
               ConfigParameterContainer.Options.UseDefaultVersionParameter,
            ConfigParameter.InputTypes.CommandLine,
            "Tools\\EncryptTool");
         _parameters.Log = log;
         // Install and IO parameters are added before the tool's own ones, after the configuration
         // has been set.
         _parameters.SetConfiguration();

         // Installation properties.
         AutoInstall.AddParameters(_parameters, AutoInstall.ApplicationType.Tool);

         // IO properties.
         FileUtility.AddParameters(_parameters, CurrentWorkingDir);

         // Parameters to be added in this order and only when missing from above!!!
         _parameters.Add(new ConfigParameter(ParamDecrypt, ParamDecryptDescription, false));
         // Limit values are 0, 0 and 16 × 1024 = 16384; the size finally used is whatever
         // EncryptUtility accepts in Main.
         _parameters.Add(new ConfigParameter(
            ParamEncryptKeySize,
            ParamEncryptKeySizeDescription,
            new ConfigParameterIntegerLimits(0, 0, 1024 * 16)));
         _parameters.Add(new ConfigParameter(
            ParamEncryptType,
            ParamEncryptTypeDescription,
            "rijndael"));
         _parameters.Add(new ConfigParameter(ParamInputData, ParamInputDataDescription, NullString));
         // Only the input file carries the OutputResolve condition.
         _parameters.Add(new ConfigParameter(ParamInputFile, ParamInputFileDescription,
            NullString, ConfigParameter.ExtraConditions.OutputResolve));
         _parameters.Add(new ConfigParameter(ParamInputRegKey, ParamInputRegKeyDescription, NullString));
         _parameters.Add(new ConfigParameter(ParamKeyData, ParamKeyDataDescription, NullString));
         _parameters.Add(new ConfigParameter(ParamKeyFile, ParamKeyFileDescription, NullString));
         _parameters.Add(new ConfigParameter(ParamKeyFilePublic, ParamKeyFilePublicDescription, NullString));
         _parameters.Add(new ConfigParameter(ParamKeyHmacData, ParamKeyHmacDataDescription, NullString));
         _parameters.Add(new ConfigParameter(ParamOutputFile, ParamOutputFileDescription, NullString));
         _parameters.Add(new ConfigParameter(ParamOutputRegKey, ParamOutputRegKeyDescription, NullString));
         // Must run after every Add call, so that each registered parameter takes its command-line
         // value.
         _parameters.GetValues();
      }

      private static void Main(string[] args)
      {
         // Constructing Program initializes the logger singleton read on the next line.
         Program program = new Program();
         Logger log = LoggerSingleton.Log;
         EncryptUtility encryptUtility = new EncryptUtility();
         String outFile = program.OutFile;
         String outputRegSubKey = program.OutRegKey;
         Byte[] cipher = null;
         Byte[] input = null;
         Byte[] keyData = null;
         String keyString = program.KeyData;
         String keyFile = program.KeyFile;
         String keyFilePublic = program.KeyFilePublic;
         String keyHmacString = program.KeyHmacData;
         String inputString = program.InputData;
         String inputFile = program.InputFile;
         String inputRegKey = program.InputRegKey;

         // For encryption, one of input data or input file is enough; when both are given, the
         // file is used later because Program.InputFile is checked first.
         if (!program.Decrypt)
         {
            if (String.IsNullOrEmpty(inputString) && String.IsNullOrEmpty(inputFile))
            {
               Console.WriteLine("You must enter either input data or an input file.");
               Environment.Exit(1);
            }
            else if (!String.IsNullOrEmpty(inputString) && !String.IsNullOrEmpty(inputFile))
            {
               log.Warn("When you enter both input data and an input file, the input file takes precedence.");
            }
         }
         else if (String.IsNullOrEmpty(inputFile))
         {
            // Data is valid only with either a key parameter type of registry subkey containing both encrypted data
            // and the encryption key or an input parameter type of encrypted hexadecimal data with corresponding
            // hexadecimal encryption key.
            if (!String.IsNullOrEmpty(inputString))
            {
               // Hex strings are parsed first; a registry subkey given as well overwrites both
               // input and keyData below.
               try
               {
                  input = inputString.ConvertHexStringToByteArray();
               }
               catch (Exception)
               {
                  Console.WriteLine("When decrypting w/o using an input-file, the input-data must be in a hexadecimal format.");
                  // Exit code 2 marks input that was given but could not be used, and code 1 marks
                  // missing input.
                  Environment.Exit(2);
               }
            }
            if (!String.IsNullOrEmpty(keyString))
            {
               try
               {
                  keyData = keyString.ConvertHexStringToByteArray();
               }
               catch (Exception)
               {
                  Console.WriteLine("When decrypting w/o using an input-file, the key-data must be in a hexadecimal format.");
                  Environment.Exit(2);
               }
            }
            if (!String.IsNullOrEmpty(inputRegKey))
            {
               // A registry input cannot be combined with a registry output subkey.
               if (outputRegSubKey != null)
               {
                  Console.WriteLine("When decrypting from a registry subkey, the decrypted output must be written to output and data key files.");
                  Environment.Exit(2);
               }
               try
               {
                  string inputFullSubKey = String.Format(CultureInfo.InvariantCulture, SecurityHklmRegistrySubkeyFormat, inputRegKey);
                  RegistryUtility regKey = new RegistryUtility(Microsoft.Win32.Registry.LocalMachine, inputFullSubKey, true);
                  // The value read must be a byte array; a failed read or cast ends up in the
                  // catch and exits with code 2.
                  input = (byte[])regKey.GetValue(SecurityRegSubKeyDataValueName, true);
                  keyData = (byte[])regKey.GetValue(SecurityRegSubKeyKeyValueName, true);
               }
               catch (Exception)
               {
                  Console.WriteLine("When decrypting from a registry subkey, it must be located under the master root subkey " +
                     "HKEY_LOCAL_MACHINE\\{0} and contain non-empty '{1}' and '{2}' values in REG_BINARY format containing the " +
                     "encrypted data and key data, respectively.", SecurityHklmRegistrySubkey, SecurityRegSubKeyDataValueName,
                     SecurityRegSubKeyKeyValueName);
                  Environment.Exit(2);
               }
            }
            // Both ciphertext and key bytes are needed, from hex parameters, the registry or a mix
            // of the two, e.g. hex input data with no key and no subkey exits with code 1.
            if (input == null || keyData == null)
            {
               Console.WriteLine("When decrypting, you must enter an input file, encrypted hexadecimal " +
                  "input and key data or input registry subkey containing encrypted binary data and key data.");
               Environment.Exit(1);
            }
         }
         else
         {
            // With an input file, input stays null, so decryption later goes through DecryptFile.
            program.InputData = null;
         }

         try
         {
            // Key files are reset before the type is set; an unknown type string makes the setter
            // throw ArgumentException.
            encryptUtility.KeyFilePublic = null;
            encryptUtility.KeyFilePrivate = null;
            encryptUtility.EncryptionChoiceString = program.EncryptType;
         }
         catch (ArgumentException)
         {
            Console.WriteLine("You must enter a valid encryption type string.");
            Environment.Exit(1);
         }
         // Writes the requested size, then stores whatever EncryptUtility reports back, so the
         // logged parameter shows the size in effect.
         encryptUtility.KeySize = program.EncryptKeySize;
         program.EncryptKeySize = encryptUtility.KeySize;
         // The HMAC key is only applied when the chosen type is a hash, and it is taken as the
         // UTF-8 bytes of the string, not as hex.
         if (keyHmacString != null && encryptUtility.IsHash)
         {
            encryptUtility.KeyHmac = System.Text.Encoding.UTF8.GetBytes(keyHmacString);
         }
         // Without an explicit key file and a registry output, the parameter is set to whatever
         // private key file EncryptUtility now reports.
         if (keyFile != null)
         {
            encryptUtility.KeyFilePrivate = keyFile;
         }
         else if (outputRegSubKey == null)
         {
            program.KeyFile = encryptUtility.KeyFilePrivate;
         }
         if (keyFilePublic != null)
         {
            encryptUtility.KeyFilePublic = keyFilePublic;
         }
         else if (outputRegSubKey == null)
         {
            program.KeyFilePublic = encryptUtility.KeyFilePublic;
         }

         // Output names are only derived when neither an output file nor an output subkey was
         // given.
         if (outFile == null && outputRegSubKey == null)
         {
            if (!program.Decrypt)
            {
               if (encryptUtility.KeyFilePrivate != null)
               {
                  // Drops the last four characters of the key file name, so "secret.key" gives
                  // "secret.dat".
                  outFile = encryptUtility.KeyFilePrivate.Substring(0, encryptUtility.KeyFilePrivate.Length - 4) + ".dat";
                  // Avoids overwriting the input: with input "secret.dat" the output becomes
                  // "secret.new.dat".
                  if (inputFile != null && String.Equals(outFile, inputFile, StringComparison.OrdinalIgnoreCase))
                  {
                     outFile = encryptUtility.KeyFilePrivate.Substring(0, encryptUtility.KeyFilePrivate.Length - 4) + ".new.dat";
                  }
               }
               else
               {
                  // With no private key file, the name comes from the type string, e.g. type X
                  // with an HMAC key gives "hash_X_hmac.dat".
                  outFile = String.Format(CultureInfo.InvariantCulture, "hash_{0}{1}.dat",
                     encryptUtility.EncryptionChoiceString,
                     encryptUtility.KeyHmac != null ? "_hmac" : String.Empty);
               }
            }
            else if (inputFile != null)
            {
               outFile = inputFile + ".decrypt";
            }
            else
            {
               // Decryption from hex data or the registry has no input file name to build on.
               outFile = "tmp.decrypt";
            }
            program.OutFile = outFile;
         }
         else if(outputRegSubKey != null && encryptUtility.IsAsymmetric)
         {
            Console.WriteLine("Encryption output to registry subkey is only supported with symmetric encryption algorithms.");
            Environment.Exit(1);
         }

         Console.WriteLine();
         log.Start();

         string logParameters = program.Parameters.GetLogParameters();
         // Redaction is attempted only when one of the three secret parameters actually has a
         // value.
         if (!String.IsNullOrEmpty(inputString) || !String.IsNullOrEmpty(keyString) || !String.IsNullOrEmpty(keyHmacString))
         {
            // Redact input-data and key data from logs.
            String[] hiddenParams =
            {
               String.Format(CultureInfo.InvariantCulture, " {0} ", ParamInputData),
               String.Format(CultureInfo.InvariantCulture, " {0} ", ParamKeyData),
               String.Format(CultureInfo.InvariantCulture, " {0} ", ParamKeyHmacData)
            };
            if (Array.Exists(hiddenParams, hidden => logParameters.Contains(hidden)))
            {
               String[] logParam = logParameters.Split('\n');
               System.Text.StringBuilder newLogParams = new System.Text.StringBuilder(logParameters.Length);
               foreach (String param in logParam)
               {
                  // A matching line keeps its text up to and including '=' and gets " (hidden)"
                  // appended, e.g. " Key = ABCD" becomes " Key = (hidden)"; a matching line
                  // without '=' is dropped entirely.
                  if (Array.Exists(hiddenParams, hidden => param.Contains(hidden)))
                  {
                     int posAssn = param.IndexOf('=');
                     if (posAssn > 0)
                     {
                        newLogParams.AppendFormat(CultureInfo.InvariantCulture, "{0} (hidden)\n", param.Substring(0, posAssn + 1));
                     }
                  }
                  else
                  {
                     // Every kept line gets a trailing newline, so the rebuilt text ends with one.
                     newLogParams.AppendFormat(CultureInfo.InvariantCulture, "{0}\n", param);
                  }
               }
               logParameters = newLogParams.ToString();
            }
         }
         log.Info(logParameters);

         try
         {
            // Any active install job runs to completion before the encryption work starts.
            if (AutoInstall.IsActive)
            {
               // Installation tool.
               ((Job)AutoInstall.Init()).DoWork();
            }

            // Main tools work.
            if (!program.Decrypt)
            {
               if (program.InputFile != null)
               {
                  // Registry output uses the overloads that hand back the generated key through
                  // keyData, so the key can be stored next to the data; file output uses the
                  // overloads without that out parameter.
                  if (outputRegSubKey != null)
                  {
                     input = System.IO.File.ReadAllBytes(program.InputFile);
                     cipher = encryptUtility.Encrypt(input, out keyData);
                  }
                  else
                  {
                     cipher = encryptUtility.EncryptFile(program.InputFile);
                  }
               }
               else
               {
                  if (outputRegSubKey != null)
                  {
                     cipher = encryptUtility.Encrypt(program.InputData, out keyData);
                  }
                  else
                  {
                     cipher = encryptUtility.Encrypt(program.InputData);
                  }
               }
            }
            else
            {
               // Input is non-null only for hex or registry input, so a null here means decrypting
               // Program.InputFile.
               if (input == null)
               {
                  cipher = encryptUtility.DecryptFile(program.InputFile);
               }
               else
               {
                  // DecryptString yields text, which is re-encoded as UTF-8 bytes so it can be
                  // written like the other results.
                  cipher = System.Text.Encoding.UTF8.GetBytes(encryptUtility.DecryptString(input, keyData));
               }
            }
            if (outputRegSubKey == null)
            {
               System.IO.File.WriteAllBytes(program.OutFile, cipher);
               // "{0}ed" turns "decrypt" or "encrypt" into "decrypted" or "encrypted".
               log.Info("Wrote {0}ed output file \"{1}\" (bytes={2:n0}).",
                  program.Decrypt ? "decrypt" : "encrypt", outFile, cipher.Length);
            }
            else
            {
               string outputFullSubKey = String.Format(CultureInfo.InvariantCulture, SecurityHklmRegistrySubkeyFormat, outputRegSubKey);
               RegistryUtility regKey = new RegistryUtility(Microsoft.Win32.Registry.LocalMachine, outputFullSubKey, true);
               // Data and key are written to separate values of the same subkey, matching the
               // names read when decrypting with Inreg.
               regKey.SetValue(SecurityRegSubKeyDataValueName, cipher);
               regKey.SetValue(SecurityRegSubKeyKeyValueName, keyData);
               log.Info("Wrote encrypted registry data and key \"HKEY_LOCAL_MACHINE\\{0}\" (data bytes={1:n0}, key bytes={2:n0}).",
                  outputFullSubKey, cipher.Length, keyData.Length);
            }
         }
         catch (Exception e)
         {
            log.Exception(e);
            // Sets the exit code instead of calling Exit, so Main returns normally and the process
            // ends with code 1.
            Environment.ExitCode = 1;
         }
      }
   }
}
