/*
 * Stores application settings in a plain text file and maps them onto the public properties of a
 * derived class by reflection. Load either reads an existing file or, when the file is missing,
 * fills in defaults through InstanciateDefaultConfiguration and writes them at once with Save.
 * Save and Load share one format: 'Name = value' lines, a '[Name]' header before each group, a
 * '{Name}' header before each list, and a blank line closing every group and list. Config supplies
 * four groups and their default values.
 */
using System;
using System.IO;

namespace TelraDex.Core.Configuration
{
    /// <summary>
    /// Gestion de la configuration par un fichier à la racine de l'application
    /// </summary>
    public class Config : ConfigurationManager
    {
        // système de log
        private const string DefaultLogLevel = "Warn";

        // Endoscope
        private const string DefaultSSIDMask = "TELRADEX_";
        private const string DefaultIPAddress = "10.0.0.1";
        private const int DefaultTCPPort = 40000;
        private const int DefaultMJpegPort = 8080;

        // Service de synchronisation
        private const string DefaultSynchronisationUrl = "https://app.service.example/api/v1";

        // Authentification
        private const string DefaultAuthentificationBaseUrl = "https://www.service.example";
        private const string DefaultAuthentificationRegisterPath = "/register";
        private const string DefaultAuthentificationLostPasswordPath = "/password";
        private const string DefaultAuthentificationLoginPath = "/login";

        #region Groupes de la configuration

        /// <summary>
        /// Marked as groups, so Save writes each as its own bracketed section and Load rebuilds it
        /// as a fresh instance; they stay null until Load has run.
        /// </summary>
        [PropertyGroup]
        public GroupLogs Logs { get; set; }

        [PropertyGroup]
        public GroupEndoscope Endoscope { get; set; }

        [PropertyGroup]
        public GroupSynchronisation Synchronisation { get; set; }

        [PropertyGroup]
        public GroupAuthentification Authentification { get; set; }

        #endregion

        #region Constructeurs

        /// <summary>
        /// Constructeur de la gestion de la configuration de l'application
        /// </summary>
        /// <param name="filename">Nom du fichier de configuration</param>
        public Config(string filename) : base(filename)
        {
            // Overrides the strict flags that the base constructor has just set: unknown keys and
            // unconvertible values are skipped during Load instead of aborting it.
            SkipMissingDataException = true;
            SkipWrongDataException = true;
        }

        #endregion

        #region Methodes

        /// <summary>
        /// Valeurs par défauts de la configuration si le fichier de config n'existe pas
        /// </summary>
        protected sealed override void InstanciateDefaultConfiguration()
        {
            #region Logs

            // Only reached from Load when the file does not exist; the values are then saved, so
            // later runs read them from the file.
            Logs = new GroupLogs
            {
                Level = DefaultLogLevel
            };

            #endregion

            #region Endoscope

            Endoscope = new GroupEndoscope
            {
                IPAddress = DefaultIPAddress,
                TCPPort = DefaultTCPPort,
                MJpegPort = DefaultMJpegPort,
                SSIDMask = DefaultSSIDMask
            };

            #endregion

            #region Synchronisation

            Synchronisation = new GroupSynchronisation
            {
                Url = DefaultSynchronisationUrl
            };

            #endregion

            #region Authentification

            Authentification = new GroupAuthentification
            {
                BaseUrl = DefaultAuthentificationBaseUrl,
                RegisterPath = DefaultAuthentificationRegisterPath,
                LostPasswordPath = DefaultAuthentificationLostPasswordPath,
                LoginPath = DefaultAuthentificationLoginPath
            };

            #endregion
        }

        #endregion

        #region Groupes de parametres

        /// <summary>
        /// Group classes need a public parameterless constructor because LoadType creates them with
        /// Activator.CreateInstance, and their properties must be of a type that ConvertValue
        /// handles.
        /// </summary>
        public class GroupLogs
        {
            public string Level { get; set; }
        }

        public class GroupEndoscope
        {
            public string IPAddress { get; set; }
            public int MJpegPort { get; set; }
            public string SSIDMask { get; set; }
            public int TCPPort { get; set; }
        }

        public class GroupSynchronisation
        {
            public string Url { get; set; }
        }

        public class GroupAuthentification
        {
            public string BaseUrl { get; set; }
            public string LoginPath { get; set; }
            public string LostPasswordPath { get; set; }
            public string RegisterPath { get; set; }
        }
        
        #endregion
    }

    /// <summary>
    /// Base for file-backed settings: a derived type exposes readable and writable public
    /// properties, either plain, grouped with PropertyGroup, or List&lt;T&gt; at the top level
    /// only, and provides its defaults in InstanciateDefaultConfiguration.
    /// </summary>
    public abstract class ConfigurationManager
    {
        #region Declarations

        /// <summary>
        /// Path used by both Save and Load; a relative path is resolved against the process working
        /// directory.
        /// </summary>
        private readonly string filename;

        protected abstract void InstanciateDefaultConfiguration();
        /// <summary>
        /// Thrown by SaveType when a List&lt;T&gt; property sits inside a group.
        /// </summary>
        public class BadConfigurationException : Exception
        {
            public BadConfigurationException() : base("Le Type dérivant de ConfigurationManager ne peut-être sauvegardé (List dans un groupe).")
            {
            }
        }

        public class BadFormatException : Exception
        {
            public BadFormatException() : base("Le fichier de configuration n'est pas au format attendu")
            {
            }
        }

        /// <summary>
        /// Thrown during Load when a key or section header names no property of the target type,
        /// unless SkipMissingDataException is set.
        /// </summary>
        public class MissingDataException : Exception
        {
            public MissingDataException(string propertyName) : base("L'information [" + propertyName + "] est inconnue dnas l'objet à charger")
            {
            }
        }

        /// <summary>
        /// Marks a property whose value is a nested object, written as its own [Name] section
        /// instead of a single line.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property)]
        public class PropertyGroup : Attribute
        {

        }

        /// <summary>
        /// Only SaveType checks this marker; a matching line already present in the file is still
        /// loaded.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property)]
        public class SkipProperty : Attribute
        {

        }

        /// <summary>
        /// ConvertValue wraps every conversion failure in this type, with the original error as the
        /// inner exception.
        /// </summary>
        public class WrongDataException : Exception
        {
            public WrongDataException(string propertyName, string propertyType) : base("L'information [" + propertyName + "] de type [" + propertyType + "] ne peut être lu. Type non géré, ou valeur incorrete")
            {
            }

            public WrongDataException(string propertyName, string propertyType, Exception innerException) : base("L'information [" + propertyName + "] de type [" + propertyType + "] ne peut être lu. Type non géré, ou valeur incorrete", innerException)
            {
            }
        }

        #endregion

        #region Getters / Setters

        /// <summary>
        /// When true, Load skips a line or section that names an unknown property instead of
        /// throwing MissingDataException; the next flag does the same for values that fail
        /// conversion.
        /// </summary>
        public bool SkipMissingDataException { get; set; }
        public bool SkipWrongDataException { get; set; }
        
        #endregion

        #region Constructeurs

        protected ConfigurationManager(string filename)
        {
            this.filename = filename;
            // Both flags start strict; derived classes such as Config relax them in their own
            // constructors.
            SkipWrongDataException = false;
            SkipMissingDataException = false;
        }

        #endregion

        #region Methodes Ecriture / Lecture

        public void Save()
        {
            // StreamWriter opened on a path replaces the whole file on every call.
            using (var sw = new StreamWriter(filename))
            {
                // Starts from the runtime type, so the derived class's properties are written and
                // not only the base's.
                SaveType(this, GetType(), sw);
                sw.Flush();
                sw.Close();
            }
        }

        /// <summary>
        /// Writes the readable public properties of one object. Group properties recurse with root
        /// false. Properties declared on ConfigurationManager itself and those marked SkipProperty
        /// are left out. Each call ends with a blank line, and LoadType uses that line to end a
        /// group.
        /// </summary>
        private void SaveType(object obj, Type type, StreamWriter sw, bool root = true)
        {
            foreach (var item in type.GetProperties())
            {
                if (!item.CanRead)
                    continue;

                if (item.GetCustomAttributes(typeof(PropertyGroup), true).Length > 0)
                {
                    // The blank line before the header is harmless on load, because LoadType skips
                    // blank lines at the root.
                    sw.WriteLine(string.Empty);
                    sw.WriteLine("[" + item.Name + "]");
                    SaveType(item.GetValue(obj, null), item.PropertyType, sw, false);
                }
                else if (item.DeclaringType != typeof(ConfigurationManager) && item.GetCustomAttributes(typeof(SkipProperty), true).Length == 0)
                {
                    // Lists are accepted only at the top level; inside a group this throws
                    // BadConfigurationException.
                    if (item.PropertyType.IsGenericType && item.PropertyType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
                    {
                        if (!root)
                            throw new BadConfigurationException();

                        SaveList(item.GetValue(obj, null), item, sw);
                        continue;
                    }

                    // ToString formats numbers and dates in the current culture, matching the
                    // culture-dependent Parse calls in ConvertValue.
                    string val = item.GetValue(obj, null).ToString();
                    // An empty string would give 'Name = ', which trims to 'Name =' on load and no
                    // longer splits on ' = '. The marker avoids this, and ConvertValue turns it
                    // back into an empty string. A stored value that is literally /empty/ also
                    // loads as empty.
                    if (val == string.Empty)
                        val = "/empty/";

                    sw.WriteLine("{0} = {1}", item.Name, val);
                }
            }
            sw.WriteLine(string.Empty);
        }

        /// <summary>
        /// Writes '{Name}', then one line per element labelled Name1, Name2 and so on, then a blank
        /// line that ends the list. LoadList ignores the labels and keeps file order.
        /// </summary>
        private void SaveList(object obj, System.Reflection.PropertyInfo item, StreamWriter sw)
        {
            sw.WriteLine("{" + item.Name + "}");
            int i = 0;
            foreach (var element in (System.Collections.IEnumerable)obj)
            {
                i++;
                sw.WriteLine("{0}{1} = {2}", item.Name, i, element);
            }
            sw.WriteLine(string.Empty);
        }

        /// <summary>
        /// With no file, defaults are created and saved right away, and nothing is read back in
        /// that run.
        /// </summary>
        public void Load()
        {
            if (!File.Exists(filename))
            {
                InstanciateDefaultConfiguration();
                Save();
                return;
            }

            using (var sr = new StreamReader(filename))
            {
                // The manager itself is the root object, so top-level lines set properties of the
                // derived class directly.
                LoadType(this, GetType(), sr);
                sr.Close();
            }
        }

        /// <summary>
        /// Reads lines into obj until the stream ends. At the root, blank lines are skipped. Inside
        /// a group, the first blank line returns to the caller, which carries on with the next
        /// section.
        /// </summary>
        private void LoadType(object obj, Type type, StreamReader sr, bool root = true)
        {
            while (!sr.EndOfStream)
            {
                var line = sr.ReadLine()?.Trim();
                if (string.IsNullOrEmpty(line))
                {
                    if (root)
                        continue;
                    break;
                }

                if (line.StartsWith("["))
                {
                    // Drops the first and last character, so '[Endoscope]' gives 'Endoscope'; the
                    // header must close on the same line.
                    var property = line.Substring(1, line.Length - 2);
                    var propertyInfo = type.GetProperty(property);

                    if (propertyInfo == null)
                    {
                        // A skipped unknown section does not consume its lines. This same call
                        // then reads them as keys of the current object, and any that match
                        // nothing are skipped in turn.
                        if (SkipMissingDataException)
                            continue;

                        throw new MissingDataException(property);
                    }

                    // A new instance replaces the current value. Keys missing from the file, or
                    // skipped, stay at the type's own default, null or zero, rather than the
                    // values from InstanciateDefaultConfiguration.
                    var propBField = Activator.CreateInstance(propertyInfo.PropertyType);
                    propertyInfo.SetValue(obj, propBField, null);
                    LoadType(propBField, propertyInfo.PropertyType, sr, false);
                    continue;
                }

                if (line.StartsWith("{"))
                {
                    var property = line.Substring(1, line.Length - 2);
                    var propertyInfo = type.GetProperty(property);

                    // The braced name must refer to a List<T> property; anything else is handled
                    // like an unknown key.
                    if (propertyInfo == null || !propertyInfo.PropertyType.IsGenericType || propertyInfo.PropertyType.GetGenericTypeDefinition() != typeof(System.Collections.Generic.List<>))
                    {
                        if (SkipMissingDataException)
                            continue;

                        throw new MissingDataException(property);
                    }

                    var newList = Activator.CreateInstance(propertyInfo.PropertyType);
                    propertyInfo.SetValue(obj, newList, null);
                    LoadList(newList, propertyInfo, sr);
                    continue;
                }

                // Splits on ' = ' including the spaces. A value containing ' = ' yields three
                // parts and throws BadFormatException, even when skipping is enabled.
                var nl = line.Split(new[] { " = " }, StringSplitOptions.None);
                if (nl.Length != 2)
                    throw new BadFormatException();

                var nom = nl[0];
                var valeur = nl[1];

                // Property lookup by exact, case-sensitive name.
                var propertyInfo2 = type.GetProperty(nom);

                if (propertyInfo2 == null)
                {
                    if (SkipMissingDataException)
                        continue;

                    throw new MissingDataException(nom);
                }

                var destinationType = propertyInfo2.PropertyType;
                // Only conversion failures fall under SkipWrongDataException; an error raised by
                // SetValue propagates.
                try
                {
                    var val = ConvertValue(valeur, destinationType, nom);
                    propertyInfo2.SetValue(obj, val, null);
                }
                catch (WrongDataException)
                {
                    // Skipping leaves the property unchanged and moves on to the next line.
                    if (SkipWrongDataException)
                        continue;

                    throw;
                }
            }
        }

        /// <summary>
        /// The element type is the list's single generic argument. Each 'NameN = value' line is
        /// converted to that type and appended through the Add method, found by reflection, until a
        /// blank line or the end of the file.
        /// </summary>
        private void LoadList(object obj, System.Reflection.PropertyInfo item, StreamReader sr)
        {
            var destinationType = item.PropertyType.GetGenericArguments()[0];
            var method = item.PropertyType.GetMethod("Add");

            while (!sr.EndOfStream)
            {
                var line = sr.ReadLine()?.Trim();
                if (string.IsNullOrEmpty(line))
                    break;

                var nl = line.Split(new[] { " = " }, StringSplitOptions.None);

                if (nl.Length != 2)
                    throw new BadFormatException();

                var nom = nl[0];
                var valeur = nl[1];

                try
                {
                    var val = ConvertValue(valeur, destinationType, nom);
                    method?.Invoke(obj, new[] { val });
                }
                catch (WrongDataException)
                {
                    // A skipped element is simply absent, so the loaded list can be shorter than
                    // the one in the file.
                    if (SkipWrongDataException)
                        continue;

                    throw;
                }
            }
        }

        /// <summary>
        /// Matches the exact destination type. Types not listed, such as long or nullable int,
        /// reach the final branch. An enum value must be a defined member name, matched
        /// case-sensitively.
        /// </summary>
        private object ConvertValue(string valeur, Type destinationType, string name)
        {
            object val;

            try
            {
                // The Parse calls use the current culture, so decimals or dates written under one
                // culture may fail to read under another.
                if (destinationType == typeof(int))
                    val = int.Parse(valeur);
                else if (destinationType == typeof(string))
                {
                    val = valeur;
                    if (valeur == "/empty/")
                        val = string.Empty;
                }
                else if (destinationType == typeof(bool))
                    val = bool.Parse(valeur);
                else if (destinationType == typeof(DateTime))
                    val = DateTime.Parse(valeur);
                else if (destinationType == typeof(double))
                    val = double.Parse(valeur);
                else if (destinationType == typeof(decimal))
                    val = decimal.Parse(valeur);
                else if (destinationType == typeof(float))
                    val = float.Parse(valeur);
                else if (destinationType.IsEnum && Enum.IsDefined(destinationType, valeur))
                    val = Enum.Parse(destinationType, valeur);
                else
                    throw new WrongDataException(name, destinationType.Name);
            }
            catch (Exception e)
            {
                // Rewraps every failure from the try block, including the WrongDataException
                // thrown just above for unsupported types, so callers see one WrongDataException
                // carrying the original error.
                throw new WrongDataException(name, destinationType.Name, e);
            }

            return val;
        }

        #endregion
    }
}
