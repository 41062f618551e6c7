/*
 * Holds a list of FMI variables for a part, each spread across seven parallel lists that share one
 * index. It works like the Excel wrapper, but once created, variables are read-only. Nested
 * FMIVariable views read the lists at their index. New variables are appended and committed in one
 * step, and removals go straight to Commit without any liveness sweep. Causality and variability
 * are stored as ints and cast back to enums that carry lowercase FMI text through
 * FMIUtils.FMIString attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251.Display;

using SelsaTo;

namespace SelsaTo.Wrappers.V1
{
    /// <summary>
    /// Invariant: the seven m_variable* lists always have the same length, with position i in each
    /// one describing the same variable. Creation appends to every list and removal removes from
    /// every list at one index.
    /// </summary>
    public class FMIWrapper : DynamicsCustomWrapper<FMIWrapper>
    {
        // Data members

        // Variable attributes
        private List<string>                        m_variableNames;  
        private List<string>                        m_variableCallStrings;
        private List<int>                           m_variableCausality;  
        private List<int>                           m_variableVariability;  
        private List<SpaceClaim.Api.V251.ICustomObject>  m_variableObjects; 
        private List<string>                        m_variableObjectMonikers;
        private List<string>                        m_variableDescriptions;

        /// <summary>
        /// Has no initializer. It is written only through the ModelDescription setter, which
        /// commits.
        /// </summary>
        private string m_modelDescription;


        // Don't try to read these from dynamics, only to be used internally
        [NonSerialized]
        public static readonly char DELIMITER      = '\u00AC'; // A character that is known not to be in any parameter name or value
        /// <summary>
        /// These key strings are marked NonSerialized so they are not treated as stored wrapper
        /// data.
        /// </summary>
        [NonSerialized]
        public static readonly string VARIABLE     = "variable";
        [NonSerialized]
        public static readonly string NAME = "name";
        [NonSerialized]
        public static readonly string METHOD = "targetMethod";
        [NonSerialized]
        public static readonly string DESCRIPTION  = "description";
        [NonSerialized]
        public static readonly string CAUSALITY    = "causality";
        [NonSerialized]
        public static readonly string VARIABILITY  = "variability";
        [NonSerialized]
        public static readonly string STARTVALUE   = "startValue";
        [NonSerialized]
        public static readonly string UUID         = "targetUuid";


        /// <summary>
        /// Members use default numbering, INPUT = 0 through UNKNOWN = 4. These ints are what
        /// m_variableCausality holds.
        /// </summary>
        public enum Causality
        {
            [FMIUtils.FMIString("input")] INPUT, 
            [FMIUtils.FMIString("output")] OUTPUT, 
            [FMIUtils.FMIString("internal")] INTERNAL,
            [FMIUtils.FMIString("none")] NONE,
            [FMIUtils.FMIString("unknown")] UNKNOWN
        }


        /// <summary>
        /// Numbered CONSTANT = 0 through UNKNOWN = 4, which is the form stored in
        /// m_variableVariability.
        /// </summary>
        public enum Variability
        {
            [FMIUtils.FMIString("constant")] CONSTANT, 
            [FMIUtils.FMIString("parameter")] PARAMETER, 
            [FMIUtils.FMIString("discrete")] DISCRETE, 
            [FMIUtils.FMIString("continuous")] CONTINUOUS,
            [FMIUtils.FMIString("unknown")] UNKNOWN
        } 



        // Constructors and Initialisation

        public FMIWrapper(CustomObject cObj)
            : base(cObj)
        {
            // Only allocates empty lists. This constructor calls neither Initialize nor Commit.
            m_variableNames = new List<string>();
            m_variableCallStrings = new List<string>();
            m_variableObjects = new List<ICustomObject>();
            m_variableCausality = new List<int>();
            m_variableVariability = new List<int>();
            m_variableDescriptions = new List<string>();
            m_variableObjectMonikers = new List<string>();
        }


        private FMIWrapper(Part part)
            : base(part)
        {
            // Initialize runs first, then the lists are created, and the Commit at the end
            // persists the empty wrapper.
            Initialize();
            m_variableNames         = new List<string>();
            m_variableCallStrings   = new List<string>();
            m_variableObjects       = new List<ICustomObject>();
            m_variableCausality     = new List<int>();
            m_variableVariability   = new List<int>();
            m_variableDescriptions  = new List<string>();
            m_variableObjectMonikers = new List<string>();

			Commit();
        }



		/// <summary>
		/// Public factory for the private Part constructor.
		/// </summary>
		public static FMIWrapper Create(Part part)
		{
		   return new FMIWrapper(part);
		}

        public override void UpdateWithCO(DynamicsObjects dos)
        {
            //nothing to update upon
        }


        public void UpdateRendering(bool saving = false)
        {
            Rendering = null;
        }


        //try to store a string into spaceclaim input
        public static string StoreString(string toInput)
        {
            // "" is stored as a single DELIMITER, and otherwise every space becomes DELIMITER.
            // This matches ExcelWrapper.StoreString.
            if (toInput == "")
                return DELIMITER.ToString() ?? "";
            return toInput.Replace(' ', DELIMITER);
        }


        //methods which allow us to update the wrapper upon dynobjects being removed
        public void DynamicsObjectRemoved()
        {
            // Removes variables whose Object is null or deleted. Reading Object first tries to
            // resolve the stored moniker.
            RemoveFMIVariables((@Variables.Where(x => x == null || x.Object == null || x.Object.IsDeleted)
                                          .Select(x => x.Name)
                                          .ToList()));
        }


        //try to load a string from spaceclaim input
        public static string LoadString(string toOutput)
        {
            // Reverses StoreString: a lone DELIMITER gives "" and every other DELIMITER becomes a
            // space.
            if (toOutput == (DELIMITER.ToString() ?? ""))
                return "";
            return toOutput.Replace(DELIMITER, ' ');
        }


		//check if an FMIVariable exists for a given name
		public bool VariableExists(string name)
		{
			// Exact, case-sensitive match on the decoded name.
			return FindVariableFromName(name) != null;
		}


        // Create an empty FMIVariable and attach to wrapper - form then fills this data in from its own input fields
        public IFMIVariable CreateFMIVariable(string name, string callstring, Causality causality, Variability variability, string description, SpaceClaim.Api.V251.ICustomObject obj)
        {
            // Every field is fixed at creation, because FMIVariable exposes no setters.
            return FMIVariable.Create(this, name, callstring, causality, variability, description, obj);
        }


        // Remove data at specific index from all member lists
        public void RemoveFMIVariable(IFMIVariable variable)
        {
            // Uses the index held by the view. It may be stale if an earlier removal shifted the
            // list.
            RemoveVariableData(variable.Index);
        }

        public void RemoveFMIVariable(String name)
        {
            IFMIVariable remove = FindVariableFromName(name);
            if (remove != null)
            {
                RemoveFMIVariable(remove);
            }
        }

        public void RemoveFMIVariables(List<string> variableNames)
        {
            foreach(string variableName in variableNames)
			{
                // Names are looked up again on every pass because each removal shifts later
                // indexes. Unknown names are skipped.
                IFMIVariable remove = FindVariableFromName(variableName);
                // An unknown name makes this lookup return null and is skipped. Lookup is
                // repeated by name because each removal shifts later indexes.
                if (remove != null)
                    RemoveVariableDataNoCommit(remove.Index);
			}
			// Commits once after the whole batch. Unlike the Excel wrapper, no check for dead
			// objects runs here.
			Commit();
            ValidateFMIWrapper();
        }

        private void RemoveVariableData(int index)
        {
            // Removes one row and commits directly.
            RemoveVariableDataNoCommit(index);
            Commit();
            ValidateFMIWrapper();
        }

        private void RemoveVariableDataNoCommit(int index)
        {
            // Removes the same position from all seven lists. An out-of-range index makes
            // List.RemoveAt throw.
            m_variableCallStrings.RemoveAt(index);
            m_variableNames.RemoveAt(index);
            m_variableObjects.RemoveAt(index);
            m_variableObjectMonikers.RemoveAt(index);
            m_variableCausality.RemoveAt(index);
            m_variableVariability.RemoveAt(index);
            m_variableDescriptions.RemoveAt(index);
        }


        public void ValidateFMIWrapper()
        {
        }


        // Gets an IFMIVariable from a name
        public IFMIVariable GetVariable(string name)
        {
            return FindVariableFromName(name);
        }


        // Find the FMIVariable with a specific name
        private IFMIVariable FindVariableFromName(string name)
        {
            // Returns the lowest-index match, or null when no name matches.
            return Variables.ToList().Find(x => x.Name == name);
        }

        public IEnumerable<IFMIVariable> Variables
        {
            get
            {
                // Each access gives a fresh single-use cursor over index-based views.
                return new FMIVariableEnumerable(this);
            }
        }



        public string ModelDescription
        {
            get
            {
                return m_modelDescription;
            }
            set
            {
                // Every assignment commits, even when the value is unchanged.
                m_modelDescription = value;
                Commit();
            }
        }

        /// <summary>
        /// Defaults are exposed for callers. CreateFMIVariable does not apply them itself.
        /// </summary>
        public static Causality DefaultCausality { get { return Causality.INPUT; } }
        public static Variability DefaultVariability { get { return Variability.CONTINUOUS; } }


        // Enumerator for fmi variables
        class FMIVariableEnumerable : IEnumerable<FMIVariable>, IEnumerator<FMIVariable>
        {
            private FMIWrapper m_fmi;
            private int m_current;

            // Constructor
            public FMIVariableEnumerable(FMIWrapper fmi)
            {
                m_fmi = fmi;
                m_current = -1;
            }

            // Get enumerator for for each
            public IEnumerator<FMIVariable> GetEnumerator() { return this; }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

            // Inherited member functions - retrieves current element - can be accessed via iterator
            public FMIVariable Current { get { return FMIVariable.Get(m_fmi, m_current); } }
            object System.Collections.IEnumerator.Current { get { return Current; } }

            // Move to next element in the list
            public bool MoveNext()
            {
                // Steps through the indexes while they are below the live name count. Example:
                // with 3 names it yields 0, 1 and 2.
                bool hasNext = m_current + 1 < m_fmi.m_variableNames.Count;
                if (hasNext)
                    m_current++;
                return hasNext;
            }

            // Reset current index to -1
            public void Reset() { m_current = -1; }

            public void Dispose() { }
        }


        // Single fmi variable within array
        class FMIVariable : IFMIVariable
        {
            /// <summary>
            /// Read-only view over the wrapper's lists at m_index.
            /// </summary>
            private FMIWrapper        m_fmiWrapper;
            private int               m_index;


            private FMIVariable(FMIWrapper fmi, string name, string callstring, Causality causality, Variability variability, string description, SpaceClaim.Api.V251.ICustomObject obj)
            {
                m_fmiWrapper = fmi;

                fmi.ValidateFMIWrapper();

                // Add new element to list of value attributes
                m_index = m_fmiWrapper.m_variableNames.Count();
                m_fmiWrapper.m_variableNames.Add(StoreString(name));
                m_fmiWrapper.m_variableCallStrings.Add(StoreString(callstring));
                m_fmiWrapper.m_variableObjects.Add(obj);
                // Enum values are stored as their ints, so Causality.OUTPUT is stored as 1.
                m_fmiWrapper.m_variableCausality.Add((int)causality);
                m_fmiWrapper.m_variableVariability.Add((int)variability);
                m_fmiWrapper.m_variableDescriptions.Add(StoreString(description));
                string objectMoniker = "";
                if (obj != null)
                    objectMoniker = obj.Moniker.ToString();
                // A null object gets an empty moniker. The Commit that follows persists the new
                // row, and m_index stays at the slot it took because nothing is removed here.
                m_fmiWrapper.m_variableObjectMonikers.Add(StoreString(objectMoniker));

                // Revalidate and commit
                m_fmiWrapper.Commit();
                m_fmiWrapper.ValidateFMIWrapper();
            }


            /// <summary>
            /// Used by Get and the enumerator. The index is not checked.
            /// </summary>
            private FMIVariable(FMIWrapper fmi, int index)
            {
                m_fmiWrapper = fmi;
                m_index = index;
                // Don't revalidate or commit - this constructor is ONLY for RETRIEVING values
            }

            // Try to create a new fmi variable at specific fmi- return null if invalid fmi
            public static FMIVariable Create(FMIWrapper wrapper, string name, string callstring, Causality causality, Variability variability, string description, SpaceClaim.Api.V251.ICustomObject obj)
            {
                // Returns null only for a null wrapper.
                return wrapper == null ? null : new FMIVariable(wrapper, name, callstring, causality, variability, description, obj);
            }

            // Retrieve a numerical value at specified index in fmi
            public static FMIVariable Get(FMIWrapper fmi, int index)
            {
                return new FMIVariable(fmi, index);
            }

            // Retrieves last value attached to the fmi
            public static FMIVariable GetLast(FMIWrapper fmi)
            {
                // On an empty wrapper this gives index -1, which fails on the first property read.
                return Get(fmi, fmi.m_variableNames.Count - 1);
            }

            // Removes everything up to and including the first dot/full stop
            public static string RemoveFirstElement(string callstring)
            {
                // Example: "body.position.x" becomes "position.x". Without a dot the whole string
                // comes back.
                return callstring.Substring(callstring.IndexOf('.') + 1);
            }

            // Does this value attribute contain valid member data?
            public bool IsCompleteAndValid()
            {
                // Requires Object to resolve to non-null, but does not check IsDeleted. Both enum
                // ints must be defined members.
                return m_index < m_fmiWrapper.m_variableNames.Count() && 
                       m_fmiWrapper.m_variableNames.ElementAt(m_index) != null &&
                       m_fmiWrapper.m_variableCallStrings.ElementAt(m_index) != null &&
                       Object != null &&
                       m_fmiWrapper.m_variableDescriptions.ElementAt(m_index) != null &&
                       m_fmiWrapper.m_variableObjectMonikers.ElementAt(m_index) != null &&
                       Enum.IsDefined(typeof(Variability), m_fmiWrapper.m_variableVariability.ElementAt(m_index)) &&
                       Enum.IsDefined(typeof(Causality), m_fmiWrapper.m_variableCausality.ElementAt(m_index));
            }


            public FMIWrapper FMIWrapper
            {
                get
                {
                    return m_fmiWrapper;
                }
            }


            public int Index
            {
                get
                {
                    return m_index;
                }
            }


            /// <summary>
            /// Returns the decoded name. There is no setter, so renaming means removing the
            /// variable and creating it again.
            /// </summary>
            public string Name
            {
                get
                {
                    return FMIWrapper.LoadString(m_fmiWrapper.m_variableNames[Index]);
                }
            }


            public string CallString
            {
                get
                {
                    return FMIWrapper.LoadString(m_fmiWrapper.m_variableCallStrings[Index]);
                }
            }


            public SpaceClaim.Api.V251.ICustomObject Object 
            {
                get
                {
                    // Resolves the stored moniker lazily against the subject document and caches
                    // the result. This call passes true as the last argument, where the Excel
                    // wrapper passes false.
                    if (m_fmiWrapper.m_variableObjects[Index] == null && m_fmiWrapper.m_variableObjectMonikers[Index] != null)
                    {
                        SpaceClaim.Api.V251.ICustomObject obj = ConversionUtils.ConvertMoniker<SpaceClaim.Api.V251.ICustomObject>(FMIWrapper.LoadString(m_fmiWrapper.m_variableObjectMonikers[Index]), m_fmiWrapper.Subject.Document, true);
                        m_fmiWrapper.m_variableObjects[Index] = obj; 
                    }
                    return m_fmiWrapper.m_variableObjects[Index];
                }
            }


            public Variability Variability
            {
                get
                {
                    // A plain cast, so an int outside the enum range is not rejected here.
                    return (Variability)m_fmiWrapper.m_variableVariability[Index];
                }
            }


            public Causality Causality
            {
                get
                {
                    return (Causality)m_fmiWrapper.m_variableCausality[Index];
                }
            }


            public string Description
            {
                get
                {
                    return FMIWrapper.LoadString(m_fmiWrapper.m_variableDescriptions[Index]);
                }
            }

            /// <summary>
            /// Returns the decoded name.
            /// </summary>
            public override string ToString() {
                return Name;
            }
        }
    }
}
