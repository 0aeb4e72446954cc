using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;

namespace UndertakerService
{
    using System.Xml;
    using System.Xml.Schema;

    public class XmlIo
    {
        private readonly string _fullFilename;

        #region Constructors
        /// <summary>
        ///      Example usage:
        /// <para>     example.Save(myObject);</para>
        /// <para>     T loadObject = example.Load&lt;T&gt;();</para>
        /// </summary>
        public XmlIo(String fullOrRelativePath)
        {
            // Only the parent directory has to exist; the file itself may be missing. A bare file
            // name such as "a.xml" is taken in the working directory.
            if (IsValidFullFilename(fullOrRelativePath))
            {
                _fullFilename = System.IO.Path.GetFullPath(fullOrRelativePath);
            }
            else
            {
                throw new ArgumentException(@"fullOrRelativePath is invalid");
            }
        }

        [Obsolete("Dieser Konstruktor existiert nur noch für die Abwärtskompatibilität.", false)]
        public XmlIo(String filepath, String filename)
        {
            Filepath = ValidateFilepath(filepath);
            Filename = ValidateFilename(filename);

            // Uses the filepath argument, so a trailing backslash that ValidateFilepath removed
            // from the Filepath property is still present here. Path.Combine handles it either
            // way.
            _fullFilename = System.IO.Path.Combine(filepath, filename);
        }
        #endregion

        #region Public properties
        public String Filepath { get; private set; }
        public String Filename { get; private set; }
        #endregion

        #region Public methods
        /// <summary>
        /// Lädt die aktuellste Entität mit den Sicherungsdatei
        /// </summary>
        /// <exception cref="SerializationException">Serialisierungsfehler (z.B. Schlüssel, Datenbank, Eigenschaften in der Datenbank, etc)</exception>
        /// <exception cref="System.IO.FileFormatException">Fehlerhafte Datei im XML Format.</exception>
        /// <exception cref="System.Security.SecurityException">Ungültige Berechtigung</exception>
        /// <exception cref="System.IO.FileNotFoundException">Datei nicht gefunden</exception>
        /// <exception cref="ArgumentNullException">Der Parameter "path" ist NULL.</exception>
        /// <exception cref="PathTooLongException">Path enthält einen oder mehrere Dateinamen, die die in der Systemdefinition definierte maximale Länge überschreitet.</exception>
        /// <exception cref="System.IO.DirectoryNotFoundException"> Ungültiger Dateipfad.</exception>
        /// <exception cref="ArgumentException">Path ist eine leerer Zeichenfolge (""), enthält nur Leerzeichen oder mehrere ungültige Zeichen. </exception>
        public T Load<T>()
        {
            // Every caller up the call stack must hold read permission for this file.
            var permission = new FileIOPermission(FileIOPermissionAccess.Read, _fullFilename);
            permission.Demand();

            var fileStream = new FileStream(_fullFilename, FileMode.Open, FileAccess.Read);
            // Default quotas apply here, so very large or deeply nested documents are rejected by
            // the reader.
            var reader = XmlDictionaryReader.CreateTextReader(fileStream, new XmlDictionaryReaderQuotas());
            var sr = new DataContractSerializer(typeof (T));
            object retVal;
            try
            {
                retVal = sr.ReadObject(reader);
            }
            catch (SerializationException ex)
            {
                // The stream is closed before rethrowing so the file is not left locked.
                // Exceptions of any other type leave it open.
                fileStream.Close();
                // Rethrows with the original exception as the inner exception, so its stack trace
                // is kept.
                throw new SerializationException(ex.Message, ex);
            }
            fileStream.Close();
            return (T) retVal;
        }

        /// <summary>
        /// Speichert die übergebene Entität als Sicherungsdatei
        /// </summary>
        /// <exception cref="NullReferenceException">ReferenceError, XmlStreamWriter ist NULL</exception>
        /// <exception cref="PathTooLongException">Path enthält einen oder mehrere Dateinamen, die die in der Systemdefinition definierte maximale Länge überschreitet.</exception>
        /// <exception cref="ArgumentNullException">Der Parameter "path" ist NULL.</exception>
        /// <exception cref="DirectoryNotFoundException"> Ungültiger Dateipfad.</exception>
        /// <exception cref="NotSupportedException">Der für path angegebene Dateiname enthält ein Doppelpunkt (:)</exception>
        /// <exception cref="SecurityException">Ungültige Berechtigung</exception>
        /// <exception cref="ArgumentException">Path ist eine leerer Zeichenfolge (""), enthält nur Leerzeichen oder mehrere ungültige Zeichen. </exception>
        public void Save<T>(T businessObject)
        {
            var permission = new FileIOPermission(FileIOPermissionAccess.Write, _fullFilename);
            permission.Demand();

            // Creates the file, or truncates an existing one, before serialization begins. If
            // WriteObject fails, the file is left partly written; the writer is closed either way.
            var writer = new XmlTextWriter(_fullFilename, Encoding.UTF8);
            if (writer == null)
            {
                throw new NullReferenceException();
            }
            writer.Formatting = Formatting.Indented;

            try
            {
                // Uses the runtime type of businessObject rather than T, so a subclass is written
                // under its own contract. A null businessObject throws here, after the writer has
                // created the file.
                var dcSerializer = new DataContractSerializer(businessObject.GetType());
                dcSerializer.WriteObject(writer, businessObject);
            }
            finally
            {
                writer.Close();
            }
        }

        /// <summary>
        /// Prüft ob die Datei dem Schema entspricht.
        /// </summary>
        /// <param name="validationSchemaFilename">Dateiname des Schemas (XSD)</param>
        /// <exception cref="SecurityException">Ungültige Berechtigung</exception>
        /// <exception cref="ArgumentException">Path ist eine leerer Zeichenfolge (""), enthält nur Leerzeichen oder mehrere ungültige Zeichen. </exception>
        /// <exception cref="PathTooLongException">Path enthält ein oder mehrere Dateinamen, die die in der Systemdefinition definierte maximale Länge überschreitet. </exception>
        /// <exception cref="DirectoryNotFoundException"> Ungültiger Dateipfad.</exception>
        /// <exception cref="IOException">XML-Datei konnte nicht gefunden werden.</exception>
        /// <exception cref="ArgumentNullException">Der Parameter "path" ist NULL.</exception>
        /// <exception cref="FileFormatException">Die XML-Datei besitzt ein ungültiges Format.</exception>
        public bool FileIsValidWith(string validationSchemaFilename)
        {
            var permission = new FileIOPermission(FileIOPermissionAccess.Read, _fullFilename);
            permission.Demand();

            // Reset before reading, because the flag keeps the last result. Without this, one
            // failed check would make every later check fail too.
            fileIsValid = true;
            var readerSettings = new XmlReaderSettings();
            // The schema path is taken relative to the XML file's own directory, not to the
            // working directory. A rooted validationSchemaFilename replaces that directory
            // completely, because Path.Combine keeps only the rooted part.
            readerSettings.Schemas.Add(null, Path.Combine(Path.GetDirectoryName(_fullFilename),validationSchemaFilename));
            readerSettings.ValidationType = ValidationType.Schema;
            readerSettings.ValidationEventHandler += XmlValidationEventHandler;
            XmlReader reader = XmlReader.Create(_fullFilename, readerSettings);
            try
            {
                // read the xml
                while (reader.Read())
                {
                }
            }
            finally
            {
                // The reader has already been created with these settings, so this assignment does
                // not change its behaviour. The file is released by the Close call that follows.
                readerSettings.CloseInput = true;
                reader.Close();
            }
            return fileIsValid;
        }
        #endregion

        #region Private static methods
        private static bool IsValidFullFilename(string fullFilename)
        {
            return (!String.IsNullOrEmpty(fullFilename) && Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(fullFilename))));
        }
        #endregion

        #region Private methods
        private string ValidateFilename(String filename)
        {
            /**
             *  ValidateFilename (Input Mask)
             * 
             * 1. Is the given filename valid?
             * 2. Does the given filename contain the file extension?
             */

            if (!IsValidEntry(filename))
            {
                throw new ArgumentException();
            }

            // The check is case-sensitive, so "data.XML" is rejected.
            if (!filename.EndsWith(".xml"))
            {
                throw new ArgumentException("Filename-extension is either missing or wrong. It must be .xml");
            }

            Filename = filename;
            return filename;
        }

        private string ValidateFilepath(String filepath)
        {
            /**
             *  ValidateFilepath (Input Mask)
             * 
             * 1. Does the filepath exist?
             * 2. Remove all "\" at the end of the path
             */

            if (!IsValidPath(filepath))
            {
                throw new DirectoryNotFoundException();
            }

            // Removes only one trailing backslash. "C:\dir\\" becomes "C:\dir\".
            if (filepath.EndsWith("\\"))
            {
                filepath = filepath.Substring(0, filepath.Length - 1);
            }

            Filepath = filepath;
            return filepath;
        }
        #endregion

        #region Private static methods

        private static bool IsValidEntry(String entry)
        {
            return (!String.IsNullOrEmpty(entry));
        }

        private static bool IsValidPath(String path)
        {
            return Directory.Exists(path);
        }
        #endregion

        #region Validation: XmlWriter, ValidationEventHandler, EventArgs

        /// <summary>
        /// Each XmlIo instance keeps its own result. FileIsValidWith resets it to true and the
        /// handler clears it.
        /// </summary>
        private Boolean fileIsValid = true;
        /// <summary>
        /// The Validation event will be raised when the XmlRead finds a validation error, for example when it finds
        /// an element with a name that isn't listed in the Schema.
        /// </summary>
        public event ValidationEventHandler ValidationEvent;
        /// <summary>
        /// Any validation event clears the flag, warnings included, so a warning alone makes
        /// FileIsValidWith return false. Subscribers get this instance as the sender, not the
        /// reader.
        /// </summary>
        private void XmlValidationEventHandler(object sender, ValidationEventArgs e)
        {
            fileIsValid = false;
            if (ValidationEvent != null)
            {
                ValidationEvent(this, e);
            }
        }

        #endregion

    }



}
