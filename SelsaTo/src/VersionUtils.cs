/*
 * Reads the version stamps that the add-in keeps in a SpaceClaim document and decides from them
 * whether the document's simulation objects must be upgraded, rebuilt from scratch or left alone.
 * UpdateDynamicsForDocument is the entry point. It reads the stamps with
 * TryGetDocumentDynamicsSerializationVersion, parses them into SerializationVersion values and
 * compares them with CURRENT_SERIALIZATION. Older documents go through UpdateDocument, which walks
 * an ordered table of upgrade steps. For each step it finds an updater for every custom object by
 * reflection in GetUpdater and commits it. Except for documents from a newer add-in,
 * UpdateSerializationVersionsFromDocument then stamps the document with CURRENT_VERSION and
 * CURRENT_SERIALIZATION.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SelsaTo
{
    public static class VersionUtils
    {
        /// <summary>
        /// Holds one of two kinds of stamp: a plain serialization number, or a dotted
        /// Major.Minor.Build with an optional Revision. The two kinds never mix in one value when
        /// it is built through the constructors. A default-constructed value has every field null,
        /// so HasSerializationVersion is false and it behaves as a dotted version with no parts.
        /// </summary>
        public struct SerializationVersion
        {
            /// <summary>
            /// Serialization-number form. The dotted fields stay null so that the comparison
            /// operators take the serialization branch.
            /// </summary>
            public SerializationVersion(UInt32 serialization)
            {
                Serialization = serialization;
                Major    = null;
                Minor    = null;
                Build    = null;
                Revision = null;
            }
            /// <summary>
            /// Dotted form. Serialization stays null, which makes every such value order below any
            /// serialization-number value.
            /// </summary>
            public SerializationVersion(UInt32 major, UInt32 minor, UInt32 build, UInt32? revision = null)
            {
                Serialization = null;
                Major    = major;
                Minor    = minor;
                Build    = build;
                Revision = revision;
            }

            public static bool operator < (SerializationVersion a, SerializationVersion b)
            {
                if (a.HasSerializationVersion && b.HasSerializationVersion) return a.Serialization < b.Serialization;
                if (a.HasSerializationVersion && !b.HasSerializationVersion) return false;
                if (!a.HasSerializationVersion && b.HasSerializationVersion) return true;
                if (a.Major != b.Major) return a.Major < b.Major;
                if (a.Minor != b.Minor) return a.Minor < b.Minor;
                if (a.Build != b.Build) return a.Build < b.Build;
                return false;
            }

            /// <summary>
            /// Gives the serialization number as plain digits, or the dotted parts joined by
            /// periods with the revision appended only when it is set, e.g. 1.2.9 or 1.2.9.4. The
            /// serialization form of this output is what UpdateSerializationVersionsFromDocument
            /// writes and compares against the stored attribute.
            /// </summary>
            public override string ToString()
            {
                if(HasSerializationVersion) return Serialization.ToString();
                String output = Major.ToString() + "." + Minor.ToString() + "." + Build.ToString();
                if (Revision.HasValue) output += "." + Revision.ToString();
                return output;
            }

            /// <summary>
            /// Mirror of operator &lt;: every serialization number is greater than every dotted
            /// version, and Revision is again ignored.
            /// </summary>
            public static bool operator > (SerializationVersion a, SerializationVersion b)
            {
                if (a.HasSerializationVersion && b.HasSerializationVersion) return a.Serialization > b.Serialization;
                if (a.HasSerializationVersion && !b.HasSerializationVersion) return true;
                if (!a.HasSerializationVersion && b.HasSerializationVersion) return false;
                if (a.Major != b.Major) return a.Major > b.Major;
                if (a.Minor != b.Minor) return a.Minor > b.Minor;
                if (a.Build != b.Build) return a.Build > b.Build;
                return false;

            }

            /// <summary>
            /// Compares the serialization number and the three dotted parts, leaving Revision out
            /// so that equality agrees with the ordering operators. Null compares equal only to
            /// null. UpdateDynamicsForDocument uses this to check that UpdateDocument actually
            /// reached CURRENT_SERIALIZATION.
            /// </summary>
            public static bool operator == (SerializationVersion a, SerializationVersion b)
            {
                return  a.Serialization == b.Serialization &&
                        a.Major         == b.Major         &&
                        a.Minor         == b.Minor         &&
                        a.Build         == b.Build;
            }

            public static bool operator != (SerializationVersion a, SerializationVersion b)
            {
                return !(a == b);
            }

            public bool Equals(SerializationVersion v)
            {
                return this == v;
            }
            
            /// <summary>
            /// Returns false for null or for any other type before unboxing, then defers to the
            /// typed Equals and so to ==.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null || !(obj is SerializationVersion)) return false;
                return Equals((SerializationVersion)obj);
            }

            /// <summary>
            /// Uses the serialization number itself when one is present. Otherwise it packs Major,
            /// Minor and Build into separate byte positions with XOR, leaving Revision out to match
            /// ==. Example: 1.2.3 gives 0x01000000 ^ 0x00020000 ^ 0x00000300 = 0x01020300.
            /// </summary>
            public override int GetHashCode()
            {
                if (HasSerializationVersion) return (int)Serialization.Value;
                return (int)(
                    Major << 24 ^ 
                    Minor << 16 ^
                    Build <<  8).Value;
            }

            /// <summary>
            /// True exactly when the serialization-number form is in use. This is what picks the
            /// branch in the comparison operators, ToString and GetHashCode.
            /// </summary>
            public bool HasSerializationVersion
            {
                get { return Serialization.HasValue; }
            }

            /// <summary>
            /// Set only in the serialization-number form and null for dotted versions.
            /// </summary>
            public UInt32? Serialization;
            /// <summary>
            /// Dotted parts. ParseSerializationVersion assigns them directly after starting from
            /// (0,0,0).
            /// </summary>
            public UInt32? Major;
            public UInt32? Minor;
            public UInt32? Build;
            /// <summary>
            /// Optional fourth dotted part. ToString shows it, but comparisons, equality and
            /// hashing ignore it.
            /// </summary>
            public UInt32? Revision;

        }

        /// <summary>
        /// Add-in version written to the version attribute of every document that this add-in
        /// stamps.
        /// </summary>
        public const string CURRENT_VERSION           = "2.9.5";
        /// <summary>
        /// Serialization number a document must end at. The last key in UpdateDocument's table has
        /// to equal this value, or updated documents are reported as not updated.
        /// </summary>
        public static readonly SerializationVersion CURRENT_SERIALIZATION = new SerializationVersion(UInt32.Parse("27"));

        // The last write time for this executable, only valid for release builds.
        public static readonly string BUILD_DATE = (new System.IO.FileInfo(Assembly.GetExecutingAssembly().Location)).LastWriteTime.ToString();


        /// <summary>
        /// Key of a document custom property. It is read only as the last fallback stamp and is
        /// deleted whenever the stamps are rewritten.
        /// </summary>
        public const String DYNAMICS_ADDIN_ALPHA_VERSION_KEY = "agx_version";
        /// <summary>
        /// Text attribute on the main part that holds the add-in version. It is also read as a
        /// serialization stamp when the serialization attribute is absent.
        /// </summary>
        public const String DYNAMICS_ADDIN_VERSION_KEY       = "DynamicsForSpaceClaim.Version";
        /// <summary>
        /// Text attribute on the main part that holds the serialization number. It is the first
        /// stamp location checked.
        /// </summary>
        public const String DYNAMICS_ADDIN_SERIALIZATION_KEY = "DynamicsForSpaceClaim.Serialization";

        /// <summary>
        /// Documents written by a newer add-in are left untouched, version stamps included.
        /// Unparsable stamps cause all simulation objects to be cleared and recreated. Documents
        /// without stamps get a fresh simulation.
        /// </summary>
        public static void UpdateDynamicsForDocument(this SpaceClaim.Api.V251.Document document)
        {
            string documentSerializationVersion;
            string documentDynamicsVersion;

            // A false result means none of the three stamp locations exist, which sends the
            // document to the fresh-simulation branch further down.
            if (TryGetDocumentDynamicsSerializationVersion(document, out documentSerializationVersion, out documentDynamicsVersion))
            {
                // Placeholders only: ParseSerializationVersion always assigns its out argument.
                SerializationVersion serializationVersion = new SerializationVersion();
                SerializationVersion dynamicsVersion = new SerializationVersion();
                // Both strings must parse, or the document is treated as holding unreadable
                // stamps. For stamps read from an old location the two strings are identical, so a
                // single parse decides both.
                if (ParseSerializationVersion(documentSerializationVersion, out serializationVersion) && ParseSerializationVersion(documentDynamicsVersion, out dynamicsVersion))
                {
                    Logger.Info(document, "Document has serialization version {0}, saved with version {1} of the add-in.", serializationVersion, dynamicsVersion);
                    // A document from a newer add-in is reported and left as it is. Returning here
                    // skips the stamp rewrite at the end, so the newer stamps survive a save.
                    if (serializationVersion > CURRENT_SERIALIZATION)
                    {
                        Logger.ErrorUser(document, Properties.Resources.NewerDynamicsObjectsNotDowngradedText, dynamicsVersion, CURRENT_VERSION);
                        // The message box is suppressed when SelsaToPlugin.NoPopups is set, but
                        // the error is logged either way.
                        if(!SelsaToPlugin.NoPopups) CustomMessageBox.ShowOkDialog(Properties.Resources.DocumentSavedInNewerVersionCaption, Logger.SafeFormat(Properties.Resources.NewerDynamicsObjectsNotDowngradedText, dynamicsVersion, CURRENT_VERSION));
                        return;
                    }
                    else
                    {
                        // CURRENT_SERIALIZATION is a serialization number, so every dotted stamp
                        // is below it and every old-style document enters UpdateDocument here.
                        if (serializationVersion < CURRENT_SERIALIZATION)
                        {
                            using (new ScopeLogger(document, "Updating document to serialization version {0}", CURRENT_SERIALIZATION))
                            {
                                // The returned version replaces the parsed one, so the check below
                                // tests where the update actually ended.
                                serializationVersion = UpdateDocument(document, serializationVersion);
                            }
                        }
                        // Taken when the update did not end exactly at CURRENT_SERIALIZATION. The
                        // objects are left as the update made them and only an error is logged.
                        if (serializationVersion != CURRENT_SERIALIZATION)
                        {
                            string message = string.Format(Properties.Resources.OutdatedDynamicsObjectsNotUpdatedText, dynamicsVersion, CURRENT_VERSION);
                            Logger.ErrorUser(document, message);
                        }
                        else
                        {
                            // Make sure a simulation exists since there is no point in the document without one
                            DynamicsObjects dynObjects = StructureUtils.LoadDynamicsObjects(document);
                            // Each companion wrapper is created only when it is missing, so
                            // existing ones are kept. The plot is tied to whichever simulation
                            // wrapper was found or just created.
                            SelsaTo.Wrappers.V1.SimulationWrapper simulationWrapper = dynObjects.SimWrapper;
                            if (simulationWrapper == null)
                                simulationWrapper = SelsaTo.Wrappers.V1.SimulationWrapper.Create(document.MainPart);
                            // The geometry group manager is looked up directly on the main part
                            // rather than through the loaded DynamicsObjects.
                            if(StructureUtils.GetGeometryGroupManagerWrapper(document.MainPart) == null)
                                SelsaTo.Wrappers.V1.GeometryGroupManagerWrapper.Create(document.MainPart);
                            if (dynObjects.Plot == null)
                                SelsaTo.Wrappers.V1.PlotWrapper.Create(document.MainPart, simulationWrapper);
                            if (dynObjects.FMI == null)
                                SelsaTo.Wrappers.V1.FMIWrapper.Create(document.MainPart);
                            if (dynObjects.Excel == null)
                                SelsaTo.Wrappers.V1.ExcelWrapper.Create(document.MainPart);
                        }
                    }
                }
                else // We can't parse serialization
                {
                    // Unreadable stamps: everything the add-in stored is discarded, and the same
                    // five wrappers as for a new document are created.
                    Logger.ErrorUser(document, Properties.Resources.OutdatedDynamicsObjectsRemovedText);
                    StructureUtils.ClearDynamicsObjectsFromDocument(document);
                    SelsaTo.Wrappers.V1.SimulationWrapper newSimulation = SelsaTo.Wrappers.V1.SimulationWrapper.Create(document.MainPart);
                    SelsaTo.Wrappers.V1.GeometryGroupManagerWrapper.Create(document.MainPart);
                    SelsaTo.Wrappers.V1.PlotWrapper.Create(document.MainPart, newSimulation);
                    SelsaTo.Wrappers.V1.FMIWrapper.Create(document.MainPart);
                    SelsaTo.Wrappers.V1.ExcelWrapper.Create(document.MainPart);
                }
            }
            else // There is no dynamics in the document
            {
                // Document without any stamp: a full set of wrappers is created, with the plot
                // bound to the new simulation.
                SelsaTo.Wrappers.V1.SimulationWrapper simulation = SelsaTo.Wrappers.V1.SimulationWrapper.Create(document.MainPart);
                SelsaTo.Wrappers.V1.GeometryGroupManagerWrapper.Create(document.MainPart);
                SelsaTo.Wrappers.V1.PlotWrapper.Create(document.MainPart, simulation);
                SelsaTo.Wrappers.V1.FMIWrapper.Create(document.MainPart);
                SelsaTo.Wrappers.V1.ExcelWrapper.Create(document.MainPart);
                // Gravity direction is guessed only for documents that had no stamps at all, not
                // for rebuilt or updated ones.
                simulation.GuessGravityDir();
            }
            // Runs on every path except the newer-version path, which returns early so that the
            // newer stamps are kept.
            UpdateSerializationVersionsFromDocument(document);
        }

        /// <summary>
        /// Accepts either a bare unsigned integer (serialization form) or three or four dotted
        /// unsigned integers (dotted form), e.g. "26" or "1.2.9". Any other shape, a part that is
        /// not a valid UInt32, or a null string yields false, because every exception inside the
        /// try is swallowed. On false the out value may be partly filled and must not be used.
        /// </summary>
        private static bool ParseSerializationVersion(string documentSerializationVersion, out SerializationVersion version)
        {
            // Gives the out parameter a value on every return path, including the early false
            // return.
            version = new SerializationVersion(0,0,0);
            try
            {
                // Version and serialization in contained in a single string for historical reasons
                if (!documentSerializationVersion.Contains('.'))
                {
                    version = new SerializationVersion(Convert.ToUInt32(documentSerializationVersion));
                    return true;
                }
                else
                {
                    String[] versionStrings = documentSerializationVersion.Split('.');
                    if (versionStrings.Length < 3 || versionStrings.Length > 4) return false;
                    version.Major = Convert.ToUInt32(versionStrings[0]);
                    version.Minor = Convert.ToUInt32(versionStrings[1]);
                    version.Build = Convert.ToUInt32(versionStrings[2]);
                    if (versionStrings.Length == 4)
                        version.Revision = Convert.ToUInt32(versionStrings[3]);
                    return true;
                }
                
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// True when any of the three stamp locations is present, whether or not its contents
        /// parse.
        /// </summary>
        public static bool DocumentHasDynamics(SpaceClaim.Api.V251.Document document)
        {
            string serilization;
            string version;
            return TryGetDocumentDynamicsSerializationVersion(document, out serilization, out version);
        }

        /// <summary>
        /// Looks in three places in order: the serialization attribute, then the version attribute,
        /// then the old custom property. When the serialization attribute exists, version comes
        /// from the version attribute. With either fallback, the one string found is returned as
        /// both serialization and version, so it is later parsed as a serialization stamp, dotted
        /// or not. Returns false only when all three are absent.
        /// </summary>
        public static bool TryGetDocumentDynamicsSerializationVersion(SpaceClaim.Api.V251.Document document, out string serialization, out string version)
        {
            if (!document.MainPart.TryGetTextAttribute(VersionUtils.DYNAMICS_ADDIN_SERIALIZATION_KEY, out serialization)) // Try to find new serialization string
            {
                if (!document.MainPart.TryGetTextAttribute(VersionUtils.DYNAMICS_ADDIN_VERSION_KEY, out serialization)) // Try to find old version string to use as serialization
                {
                    SpaceClaim.Api.V251.CustomProperty value;
                    if (document.CustomProperties.TryGetValue(VersionUtils.DYNAMICS_ADDIN_ALPHA_VERSION_KEY, out value)) // Try to find SpaceClaim 16 serializarion
                        serialization = (string)value.Value;
                    else
                    {
                        serialization = version = "";
                        return false; // No serialization string found
                    }
                }
                // Both fallback sources end up here, which is why the caller can receive the same
                // dotted string twice.
                version = serialization;
            }
            else // Since we found the serialization, there should also be a version key
            {
                if (!document.MainPart.TryGetTextAttribute(VersionUtils.DYNAMICS_ADDIN_VERSION_KEY, out version))
                    version = ""; // This should not happen for documents written with new serialization attributes
            }
            return true;
        }

        /// <summary>
        /// Deletes the old custom-property stamp if it is present. Unless keepTextAttributes is
        /// true, it also removes both text-attribute stamps, after which DocumentHasDynamics
        /// reports false for the document.
        /// </summary>
        public static void RemoveOldSerializationVersionsFromDocument(SpaceClaim.Api.V251.Document document, bool keepTextAttributes = false)
        {
            SpaceClaim.Api.V251.CustomProperty version;
            if (document.CustomProperties.TryGetValue(VersionUtils.DYNAMICS_ADDIN_ALPHA_VERSION_KEY, out version))
            {
                document.CustomProperties[VersionUtils.DYNAMICS_ADDIN_ALPHA_VERSION_KEY].Delete();
            }
            if (!keepTextAttributes)
            {
                document.MainPart.RemoveTextAttribute(VersionUtils.DYNAMICS_ADDIN_VERSION_KEY);
                document.MainPart.RemoveTextAttribute(VersionUtils.DYNAMICS_ADDIN_SERIALIZATION_KEY);
            }
        }

        /// <summary>
        /// Removes the old custom-property stamp and writes the current add-in version and
        /// serialization number. Each attribute is written only when it is absent or holds a
        /// different value, so a document already stamped as current gets no attribute writes.
        /// </summary>
        public static void UpdateSerializationVersionsFromDocument(SpaceClaim.Api.V251.Document document)
        {
            // Passing true keeps the text attributes, which are overwritten just below instead of
            // being removed.
            RemoveOldSerializationVersionsFromDocument(document, true);
            string str;
            
            if (!document.MainPart.TryGetTextAttribute(VersionUtils.DYNAMICS_ADDIN_VERSION_KEY, out str) || str != CURRENT_VERSION)
                document.MainPart.SetTextAttribute(VersionUtils.DYNAMICS_ADDIN_VERSION_KEY, CURRENT_VERSION);
            if(!document.MainPart.TryGetTextAttribute(VersionUtils.DYNAMICS_ADDIN_SERIALIZATION_KEY, out str) || str != CURRENT_SERIALIZATION.ToString())
                document.MainPart.SetTextAttribute(VersionUtils.DYNAMICS_ADDIN_SERIALIZATION_KEY, CURRENT_SERIALIZATION.ToString());
        }

        /// <summary>
        /// Typed base for per-wrapper updaters. GetUpdater hands it a CustomWrapper through
        /// Wrapper, and the setter stores it as T, so a wrapper of another type leaves m_wrapper
        /// null.
        /// </summary>
        public class Updater<T> : Updater where T : SpaceClaim.Api.V251.CustomWrapper
        {
            public override SpaceClaim.Api.V251.CustomWrapper Wrapper { set { m_wrapper = value as T; } }
            /// <summary>
            /// Set only through the Wrapper setter. It stays null until then, or when the cast
            /// fails.
            /// </summary>
            protected T m_wrapper;
        }

        /// <summary>
        /// Finds an updater for one custom object by convention. cObj.Type is resolved as a type
        /// name, and the updater is expected as a nested class named Updater inside that type. The
        /// wrapper instance comes from invoking a static GetWrapper found on the type's grandparent
        /// base class. The updater is built with its parameterless constructor and given the
        /// wrapper. Returns null when the object is deleted or any piece is missing.
        /// </summary>
        private static Updater GetUpdater(SpaceClaim.Api.V251.CustomObject cObj)
        {
            // Get the declaring wrapper type ie "OurNamespace.SomeWrapper"
            // from there get to "OurNamespace.SomeWrapper+Updater"
            if (!cObj.IsDeleted)
            {
                // Type.GetType returns null instead of throwing when the name cannot be resolved,
                // which leads to the null return below.
                Type t = Type.GetType(cObj.Type);
                // "+" is the reflection separator for nested types, so this names a class Updater
                // declared inside the wrapper class.
                Type updaterType = Type.GetType(cObj.Type + "+Updater");
                if (t != null && updaterType != null )
                {
                    // GetWrapper is invoked as a static method with the custom object as its only
                    // argument.
                    MethodInfo baseGet = t.BaseType.BaseType.GetMethod("GetWrapper");
                    ConstructorInfo update = updaterType.GetConstructor(Type.EmptyTypes);
                    SpaceClaim.Api.V251.CustomWrapper wrapper = null;
                    if (baseGet != null)
                        wrapper = (SpaceClaim.Api.V251.CustomWrapper)baseGet.Invoke(null, new [] { cObj });
                    if (update != null && wrapper != null)
                    {
                        Updater u = (Updater)update.Invoke(null);
                        u.Wrapper = wrapper;
                        return u;
                    }
                }
            }
            // If we got this far, the CustomObject was "deleted" or we failed to find the corresponding updater
            if (cObj.Type == SelsaTo.Wrappers.V1.SimulationWrapper.Type ||
                cObj.Type == SelsaTo.Wrappers.V1.RigidBodyWrapper.Type ||
                cObj.Type == SelsaTo.Wrappers.V1.ConstraintWrapper.Type ||
                cObj.Type == SelsaTo.Wrappers.V1.SubRigidBodyWrapper.Type ||
                cObj.Type == SelsaTo.Wrappers.V1.GeometryWrapper.Type)
            {
                // Only these five types produce a user-visible error. Any other object without an
                // updater is skipped silently.
                Logger.ErrorUser(cObj.Document, Properties.Resources.OutdatedDynamicsObjectsNotUpdatedText);
            }
            return null;
        }


        /// <summary>
        /// One upgrade step: it calls the matching UpdateFrom method on an updater for the given
        /// document.
        /// </summary>
        private delegate void UpdateFun(Updater up, SpaceClaim.Api.V251.Document document);

        /// <summary>
        /// Runs, in table order, every step whose key is above docSerializationVersion and returns
        /// the version reached. Each step visits every custom object of the main part, applies the
        /// step to its updater and commits it. Example: a document at 25 skips all dotted keys and
        /// keys 1 to 25, then runs 26 and 27 and returns 27. A document at 1.2.9 runs 1.3.0, 1.3.1
        /// and then every numbered step.
        /// </summary>
        private static SerializationVersion UpdateDocument(SpaceClaim.Api.V251.Document document, SerializationVersion docSerializationVersion)
        {
            // Sequentially apply all updaters that are needed to get from the oldest document Serialization Version to the latest (current) Serialization Version.
            foreach (var pair in new KeyValuePair<SerializationVersion, UpdateFun>[]{
                // SpaceClaim 16 Serialization 1 - version 1.1.0 ------- First Version
                // SpaceClaim 16 Serialization 9 - version 1.1.8 ------- Only used in Beta, Updater 1.1.9 takes care of this
                // SpaceClaim 16 Serialization 15 - version 1.2.9 ------ Only used in Beta, Updater 1.3.0 takes care of this
                // SpaceClaim 16 Serialization Equivalent Version 1.3.1 -------------------Start going from version x to version (x+1), i.e. 1.3.1 -> 1 -> 2... instead of Version 1 -> Version 2 -> Version 3                    
                // Serialization 0, previously for SpaceClaim versions below 2023 R2, was 27 in General release
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,1,1), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_1_0_to_1_1_1(doc); }), 
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,1,2), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_1_1_to_1_1_2(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,1,3), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_1_2_to_1_1_3(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,1,4), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_1_3_to_1_1_4(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,1,5), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_1_4_to_1_1_5(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,1,6), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_1_5_to_1_1_6(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,1,7), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_1_6_to_1_1_7(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,1,8), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_1_7_to_1_1_8(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,1,9), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_1_8_to_1_1_9(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,1,10), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_1_9_to_1_1_10(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,1,11), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_1_10_to_1_1_11(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,1,12), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_1_11_to_1_1_12(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,1,13), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_1_12_to_1_1_13(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,1,14), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_1_13_to_1_1_14(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,1,15), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_1_14_to_1_1_15(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,1,16), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_1_15_to_1_1_16(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,1,17), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_1_16_to_1_1_17(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,1,18), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_1_17_to_1_1_18(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,2,0), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_1_18_to_1_2_0(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,2,1), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_2_0_to_1_2_1(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,2,2), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_2_1_to_1_2_2(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,2,3), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_2_2_to_1_2_3(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,2,4), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_2_3_to_1_2_4(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,2,5), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_2_4_to_1_2_5(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,2,6), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_2_5_to_1_2_6(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,2,7), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_2_6_to_1_2_7(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,2,8), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_2_7_to_1_2_8(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,2,9), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_2_8_to_1_2_9(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,3,0), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_2_9_to_1_3_0(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1,3,1), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_3_0_to_1_3_1(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(1), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_3_1_to_1(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(2), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_1_to_2(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(3), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_2_to_3(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(4), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_3_to_4(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(5), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_4_to_5(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(6), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_5_to_6(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(7), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_6_to_7(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(8), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_7_to_8(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(9), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_8_to_9(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(10), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_9_to_10(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(11), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_10_to_11(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(12), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_11_to_12(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(13), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_12_to_13(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(14), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_13_to_14(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(15), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_14_to_15(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(16), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_15_to_16(doc); }),
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(19), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_16_to_19(doc); }), // v2.8.1 Removed all legacy serialization from Transform, Vector3, Vector2, Quaternion
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(20), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_19_to_20(doc); }), // v2.8.2 Updated the URDF documentation format, added serialization to TransformOverride
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(21), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_20_to_21(doc); }), // v2.8.3 Added start scene save data for RigidBodyWrapper and ConstraintWrapper, and Inertia override for RigidBodyWrapper.
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(22), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_21_to_22(doc); }), // v2.8.4 Added additional serialization to RigidBodyWrapper
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(23), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_22_to_23(doc); }), // v2.8.5 Added additional serialization to RigidBodyWrapper
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(24), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_23_to_24(doc); }), // v2.8.6 URDF exporter changes (big, deprecated WrapperCollection for StructureUtils.GetCollectionWrapper)
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(25), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_24_to_25(doc); }), // v2.8.7 Adding SolverSettings to constraints and an alt. Springwrapper as constraint.
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(26), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_25_to_26(doc); }), // v2.8.8 Save Directional Actuator state to document.
                new KeyValuePair<SerializationVersion, UpdateFun>( new SerializationVersion(27), (Updater up, SpaceClaim.Api.V251.Document doc) => { up.UpdateFrom_26_to_27(doc); }) // v2.9.0 Adding saw idler assembly and scripted contact filters
            })
            {
                // The table must stay in ascending order, because the running version is raised
                // after each step and an entry placed after a higher key is skipped. A stamp of 17
                // or 18 has no key of its own, so it is below 19 and gets the 16-to-19 step.
                if (docSerializationVersion < pair.Key)
                {
                    foreach (SpaceClaim.Api.V251.CustomObject cObj in document.MainPart.CustomObjects)
                    {
                        // Deleted objects and objects whose type has no nested Updater give null
                        // and take no part in this step.
                        Updater upd = GetUpdater(cObj);
                        if (upd != null)
                        {
                            pair.Value(upd, document); // Store the saved values in upd.m_saveVariables
                            upd.Commit(); // Apply the values in m_saveVariables to the existing wrapper
                        }
                    }
                    // Advanced even when no object had an updater, so the step counts as done for
                    // the document.
                    docSerializationVersion = pair.Key;
                }
            }
            // Equals the input when every key is at or below it. UpdateDynamicsForDocument calls
            // this only with a version below CURRENT_SERIALIZATION.
            return docSerializationVersion;
        }
    }
}
