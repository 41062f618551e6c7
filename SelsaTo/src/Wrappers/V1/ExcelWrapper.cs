/*
 * Stores a list of Excel-linked variables for a part and keeps it consistent with the document's
 * dynamics objects. Each variable is spread across eight parallel lists that share one index.
 * Nested ExcelVariable objects are thin views that hold the wrapper and an index and read or write
 * those lists. Every setter and every removal runs Validate, which drops variables whose object
 * has died and then commits. Strings are stored through StoreString and read back through
 * LoadString, so names and call strings stay in their encoded form inside the lists.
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
    /// Invariant: the eight m_variable* lists always have the same length, and position i in each
    /// list belongs to the same variable. Adding appends to every list, and removing calls RemoveAt
    /// on every list at one index, so the lists stay aligned.
    /// </summary>
    public class ExcelWrapper : DynamicsCustomWrapper<ExcelWrapper>
    {
        // Data members

        // Variable attributes
        private List<string>                        m_variableNames;
        private List<string>                        m_variableCallStrings;
        private List<int>                           m_variableDirections;
        private List<string>                        m_variableIndexNames;
        private List<int>                           m_variableTypes;
        private List<SpaceClaim.Api.V251.ICustomObject>  m_variableObjects;
        private List<string>                        m_variableObjectMonikers;
        private List<bool>							m_variableForcedOutput;

        /// <summary>
        /// Starts as an empty path. The ExcelPath setter persists it through
        /// CommitWithoutDestroyingUpdateState rather than Commit.
        /// </summary>
        private string m_excelPath = "";


		// A character that is known not to be in any parameter name or value
        [NonSerialized]
        public static readonly char DELIMITER = '\u00AC'; 

        /// <summary>
        /// Kept in m_variableDirections as a plain int. A new variable starts at -1, which casts
        /// back to UNDEFINED.
        /// </summary>
        public enum Direction
        {
            UNDEFINED = -1,
            TO_DOCUMENT = 0,
            FROM_DOCUMENT = 1
        }

        /// <summary>
        /// Kept in m_variableTypes as an int. New variables start at -1, which is UNDEFINED.
        /// </summary>
        public enum ValueType
        {
            UNDEFINED = -1,
            BOOLEAN = 0,
            REAL = 1,
            UINT = 2
        }

        // ExcelIndex class designed to hold excel sheet names
        public class ExcelIndex
        {
            private string m_name;

            public ExcelIndex(string name)
            {
                m_name = name;
            }
            public string Name
            {
                get { return m_name; }
            }
        }



        // Constructors and Initialisation

        public ExcelWrapper(CustomObject cObj)
            : base(cObj)
        {
            // This constructor only allocates empty lists. It calls neither Initialize nor Commit,
            // unlike the Part constructor below.
            m_variableNames = new List<string>();
            m_variableCallStrings = new List<string>();
            m_variableObjects = new List<ICustomObject>();
            m_variableDirections = new List<int>();
            m_variableIndexNames = new List<string>();
            m_variableObjectMonikers = new List<string>();
            m_variableTypes = new List<int>();
            m_variableForcedOutput = new List<bool>();
        }



        private ExcelWrapper(Part part)
            : base(part)
        {
            // Initialize runs first. Commit runs only after all eight lists exist, so the first
            // commit sees empty but non-null lists.
            Initialize();
            m_variableNames = new List<string>();
            m_variableCallStrings = new List<string>();
            m_variableObjects = new List<ICustomObject>();
            m_variableDirections = new List<int>();
            m_variableIndexNames = new List<string>();
            m_variableObjectMonikers = new List<string>();
            m_variableTypes = new List<int>();
            m_variableForcedOutput = new List<bool>();

			Commit();
        }

		/// <summary>
		/// Public entry point for a new wrapper, because the Part constructor is private.
		/// </summary>
		public static ExcelWrapper Create(Part part)
		{
			return new ExcelWrapper(part);
		}

        public override void UpdateWithCO(DynamicsObjects dos)
        {
            //nothing to update upon
        }


        /// <summary>
        /// Clears Rendering whatever the value of saving, so the wrapper draws nothing.
        /// </summary>
        public void UpdateRendering(bool saving = false)
        {
            Rendering = null;
        }


        //methods which allow us to update the wrapper upon dynobjects being removed
        public void DynamicsObjectRemoved()
        {
            // The @ prefix only names the Variables property. Unlike Validate, this also removes
            // variables whose Object is null, which covers a moniker that no longer resolves.
            // Names are collected first and removed afterwards, so the lists are not changed while
            // Variables is being walked.
            RemoveExcelVariables((@Variables.Where(x => x == null || x.Object == null || x.Object.IsDeleted)
                                          .Select(x => x.Name)
                                          .ToList()));
        }


        // Wrapper utility methods
        public void ToDocument()
        {
            // Does nothing when the document has no simulation controller or the controller has no
            // ExcelApplication.
            SimulationController simController = StructureUtils.TryGetSimulationController(Subject.Document);
            if (simController != null && simController.ExcelApplication != null)
                simController.ExcelApplication.ClearSheetAndSetup();
        }


		//check if an ExcelVariable exists for a given name
		public bool VariableExists(string name)
		{
			// Compares the loaded name, with spaces restored, against name. This is exact and
			// case-sensitive.
			return FindVariableFromName(name) != null;
		}


		// create an empty ExcelVariable and attach to wrapper - form then fills this data in from its own input fields
		public IExcelVariable CreateExcelVariable(string name, string callstring, SpaceClaim.Api.V251.ICustomObject obj)
		{
			// Appends the new variable and commits at once. Its direction and value type are
			// UNDEFINED until they are set.
			return ExcelVariable.Create(this, name, callstring, obj);
		}


		// Remove data at specific index from all member lists
		public void RemoveExcelVariable(IExcelVariable variable)
		{
			// Uses the index the view holds. A view taken before another removal may now point at
			// a different variable or past the end.
			RemoveVariableData(variable.Index);
		}

		public void RemoveExcelVariable(string name)
		{
			// An unknown name is ignored silently.
			IExcelVariable remove = FindVariableFromName(name);
			if (remove != null)
			{
				RemoveExcelVariable(remove);
			}
		}

		public void RemoveExcelVariables(List<string> variableNames)
		{
			foreach (string variableName in variableNames)
			{
				IExcelVariable remove = FindVariableFromName(variableName);
				// FindVariableFromName returns null for an unknown or duplicate-removed name, and
				// such names are skipped. Each removal also shifts later indexes, which is
				// why lookup is by name on every pass.
				if (remove != null)
					RemoveVariableDataNoCommit(remove.Index);
			}
			// Commits once for the whole batch. Validate(true) also sweeps out any other variables
			// whose objects have died.
			Validate(true);
			ValidateExcelWrapper();
		}

		private void RemoveVariableData(int index)
		{
			RemoveVariableDataNoCommit(index);
			// Validate(true) both sweeps dead objects and commits the removal.
			Validate(true);
			ValidateExcelWrapper();
		}

		private void RemoveVariableDataNoCommit(int index)
		{
			// Removes the same position from all eight lists to keep them aligned. An index out of
			// range makes List.RemoveAt throw.
			m_variableCallStrings.RemoveAt(index);
			m_variableNames.RemoveAt(index);
			m_variableObjects.RemoveAt(index);
			m_variableObjectMonikers.RemoveAt(index);
			m_variableDirections.RemoveAt(index);
			m_variableIndexNames.RemoveAt(index);
			m_variableTypes.RemoveAt(index);
			m_variableForcedOutput.RemoveAt(index);
		}


		public void ValidateExcelWrapper()
        {
        }


        // Gets an IExcelVariable from a name
        public IExcelVariable GetVariable(string name)
        {
            return FindVariableFromName(name);
        }


        // Find the ExcelVariable with a specific name
        private IExcelVariable FindVariableFromName(string name)
        {
            // Builds a view for every variable and returns the first one whose name matches. With
            // duplicate names the lowest index wins. If nothing matches it returns null.
            return Variables.ToList().Find(x => x.Name == name);
        }


        // Strings are parsed as space separated in base part class, so space is replaced with the delimiter in stored string
        public static string StoreString(string toInput)
        {
            // An empty string is stored as a single DELIMITER, so it is never written as an empty
            // token. Otherwise each space becomes DELIMITER: "Body 1" is stored as "Body" +
            // DELIMITER + "1".
            if(toInput == "")
                return DELIMITER.ToString() ?? "";
            return toInput.Replace(' ', DELIMITER);
        }

        // Reverse converts a formatted string back from its stored value
        public static string LoadString(string toOutput)
        {
            // Reverses StoreString. A lone DELIMITER gives "" and every other DELIMITER becomes a
            // space.
            if (toOutput == (DELIMITER.ToString() ?? ""))
                return "";
            return toOutput.Replace(DELIMITER, ' ');
        }


        // Validate the list to ensure that it remains valid
        public void Validate(bool forceCommit)
        {
			// Only variables with a non-null Object are checked, so a variable whose object is
			// null stays in the list here. Reading Object may first resolve the stored moniker.
			List<string> removeNames = new List<string>();
			foreach(IExcelVariable excelVar in Variables) 
			{
				if(excelVar.Object != null) 
				{
					if(excelVar.Object.IsDeleted || !StructureUtils.DynamicsObjectIsAlive(excelVar.Object))
					{
						removeNames.Add(excelVar.Name);
					}
				}
			}
			if(removeNames.Count > 0)
			{
				// RemoveExcelVariables calls Validate(true) again. That inner pass finds nothing
				// left to remove and commits, so this recursion stops after one level.
				RemoveExcelVariables(removeNames);
			}
			// The commit happens when something was removed or when forceCommit is true. A removal
			// therefore commits in both the nested call and here.
			if (removeNames.Count > 0 || forceCommit)
			{
				Commit();
			}
		}


        public IEnumerable<IExcelVariable> Variables
        {
            get
            {
                // Each access builds a fresh cursor that starts before the first item. The
                // enumerable is its own enumerator, so one instance can only be walked once.
                return new ExcelVariableEnumerable(this);
            }
        }



        public string ExcelPath
        {
            get
            {
                return m_excelPath;
            }
            set
            {
                m_excelPath = value;
                CommitWithoutDestroyingUpdateState();
            }
        }


        public int NumVariables
        {
            get
            {
                // Any of the parallel lists would give the same count. Call strings are used here.
                return m_variableCallStrings.Count;
            }
        }


        // EXCEL VARIABLE CLASSES


        // Enumerator for excel variables
        class ExcelVariableEnumerable : IEnumerable<ExcelVariable>, IEnumerator<ExcelVariable>
        {
            /// <summary>
            /// Yields index-based views built on demand. It reads the wrapper's live list length on
            /// every step, so lists changed during a walk shift what later steps see.
            /// </summary>
            private ExcelWrapper m_wrapper;
            private int m_current;

            // Constructor
            public ExcelVariableEnumerable(ExcelWrapper wrapper)
            {
                m_wrapper = wrapper;
                m_current = -1;
            }

            // Get enumerator for for each
            public IEnumerator<ExcelVariable> GetEnumerator() { return this; }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

            // Inherited member functions - retrieves current element - can be accessed via iterator
            public ExcelVariable Current { get { return ExcelVariable.Get(m_wrapper, m_current); } }
            object System.Collections.IEnumerator.Current { get { return Current; } }

            // Move to next element in the list
            public bool MoveNext()
            {
                // Moves forward only while the next index is below the current name count.
                // Example: with 2 names it yields indexes 0 and 1, then returns false.
                bool hasNext = m_current + 1 < m_wrapper.m_variableNames.Count;
                if (hasNext)
                    m_current++;
                return hasNext;
            }

            // Reset current index to -1
            public void Reset() { m_current = -1; }

            public void Dispose() { }
        }


        // Single excel variable within array
        class ExcelVariable : IExcelVariable
        {
            /// <summary>
            /// Holds no data of its own. Every property reads or writes the wrapper's lists at
            /// m_index.
            /// </summary>
            private ExcelWrapper  m_excelWrapper;
            private int           m_index;


            private ExcelVariable(ExcelWrapper wrapper, string name, string callstring, SpaceClaim.Api.V251.ICustomObject obj)
            {
                m_excelWrapper = wrapper;

                // Reads m_variableNames.Count() before appending, so m_index is the slot the new
                // entries take.
                wrapper.ValidateExcelWrapper();

                // Add new element to list of value attributes
                m_index = m_excelWrapper.m_variableNames.Count();
                m_excelWrapper.m_variableNames.Add(ExcelWrapper.StoreString(name));
                m_excelWrapper.m_variableCallStrings.Add(ExcelWrapper.StoreString(callstring));
                m_excelWrapper.m_variableObjects.Add(obj);
                // The defaults are direction -1 (UNDEFINED), an empty sheet name, type -1
                // (UNDEFINED) and no forced output. The form fills these in later through the
                // setters.
                m_excelWrapper.m_variableDirections.Add(-1);
                m_excelWrapper.m_variableIndexNames.Add(ExcelWrapper.StoreString(""));
                m_excelWrapper.m_variableTypes.Add(-1);
                m_excelWrapper.m_variableForcedOutput.Add(false);

                // With no object the moniker is stored as "", which StoreString encodes as a
                // single DELIMITER.
                string objectMoniker = "";
                if (obj != null)
                    objectMoniker = obj.Moniker.ToString();
                m_excelWrapper.m_variableObjectMonikers.Add(ExcelWrapper.StoreString(objectMoniker));

                // Revalidate and commit
                m_excelWrapper.Validate(true);
                // Validate(true) may have removed earlier dead variables, which shifts this one
                // down. The index is taken again from the new last position.
                m_index = m_excelWrapper.m_variableNames.Count() - 1;
                m_excelWrapper.ValidateExcelWrapper();
            }


            /// <summary>
            /// Used by Get and the enumerator. The index is not checked against the list length.
            /// </summary>
            private ExcelVariable(ExcelWrapper wrapper, int index)
            {
                m_excelWrapper = wrapper;
                m_index = index;
                // Don't revalidate or commit - this constructor is ONLY for RETRIEVING values
            }

            // Try to create a new excel variable at specific wrapper - return null if invalid wrapper
            public static ExcelVariable Create(ExcelWrapper wrapper, string name, string callstring, SpaceClaim.Api.V251.ICustomObject obj)
            {
                // Returns null only when wrapper is null.
                return wrapper == null ? null : new ExcelVariable(wrapper, name, callstring, obj);
            }

            // Retrieve a call at specified index in wrapper
            public static ExcelVariable Get(ExcelWrapper wrapper, int index)
            {
                return new ExcelVariable(wrapper, index);
            }

            // Retrieves last call attached to the wrapper
            public static ExcelVariable GetLast(ExcelWrapper wrapper)
            {
                // On an empty wrapper this produces a view with index -1, and reading any property
                // from it throws.
                return Get(wrapper, wrapper.m_variableNames.Count - 1);
            }

            // Removes everything up to and including the first dot/fullstop
            public static string RemoveFirstElement(string callstring)
            {
                // Example: "velocity.x" becomes "x". Without a dot IndexOf gives -1, so the whole
                // string is returned.
                return callstring.Substring(callstring.IndexOf('.') + 1);
            }

            // Does this value attribute contain valid member data?
            public bool IsCompleteAndValid()
            {
                // Reading Object may resolve and cache the moniker. Enum.IsDefined accepts -1
                // because UNDEFINED is a Direction member, so the default direction still counts
                // as valid here. ValueType and ForceOutput are not part of this test.
                return m_index < m_excelWrapper.m_variableNames.Count() &&
                       m_excelWrapper.m_variableNames.ElementAt(m_index) != null &&
                       m_excelWrapper.m_variableCallStrings.ElementAt(m_index) != null &&
                       Object != null && !Object.IsDeleted &&
                       m_excelWrapper.m_variableIndexNames.ElementAt(m_index) != null &&
                       m_excelWrapper.m_variableObjectMonikers.ElementAt(m_index) != null &&
                       Enum.IsDefined(typeof(Direction), m_excelWrapper.m_variableDirections.ElementAt(m_index));
            }


            // Get a UUID from a variable name
            public string GetUniqueID()
            {
                // Removes spaces and both parentheses from the loaded name. Example: "Arm (left)"
                // gives "Armleft".
                return Name.Replace(" ", "").Replace(")","").Replace("(","");
            }


            public ExcelWrapper ExcelWrapper
            {
                get
                {
                    return m_excelWrapper;
                }
            }


            public int Index
            {
                get
                {
                    return m_index;
                }
            }


            public string Name
            {
                get
                {
                    // Decodes the stored form, so callers always see real spaces.
                    return ExcelWrapper.LoadString(m_excelWrapper.m_variableNames[Index]);
                }
                set
                {
                    // Each setter writes the encoded value and then calls Validate(true). Every
                    // single property change therefore commits.
                    m_excelWrapper.m_variableNames[Index] = ExcelWrapper.StoreString(value);
                    m_excelWrapper.Validate(true);
                }
            }


            public string CallString
            {
                get
                {
                    return ExcelWrapper.LoadString(m_excelWrapper.m_variableCallStrings[Index]);
                }
                set
                {
                    m_excelWrapper.m_variableCallStrings[Index] = ExcelWrapper.StoreString(value);
                    m_excelWrapper.Validate(true);
                }
            }


            public SpaceClaim.Api.V251.ICustomObject Object
            {
                get
                {
                    // Resolves the stored moniker lazily against the subject document when no
                    // object is cached, and caches the result. If resolution returns null, the
                    // next read tries again.
                    if (m_excelWrapper.m_variableObjects[Index] == null && m_excelWrapper.m_variableObjectMonikers[Index] != null)
                    {
                        SpaceClaim.Api.V251.ICustomObject obj = ConversionUtils.ConvertMoniker<SpaceClaim.Api.V251.ICustomObject>(ExcelWrapper.LoadString(m_excelWrapper.m_variableObjectMonikers[Index]), m_excelWrapper.Subject.Document, false);
                        m_excelWrapper.m_variableObjects[Index] = obj;
                    }
                    return m_excelWrapper.m_variableObjects[Index];
                }
                set
                {
                    // The moniker and the cached object are always written together. A null value
                    // stores an empty moniker.
                    if (value != null)
                    {
                        m_excelWrapper.m_variableObjectMonikers[Index] = ExcelWrapper.StoreString(value.Moniker.ToString());
                        m_excelWrapper.m_variableObjects[Index] = value;
                    }
                    else
                    {
                        m_excelWrapper.m_variableObjectMonikers[Index] = ExcelWrapper.StoreString("");
                        m_excelWrapper.m_variableObjects[Index] = value;
                    }

                    m_excelWrapper.Validate(true);
                }
            }


            public Direction Direction
            {
                get
                {
                    // A raw int that is not a Direction member still casts without error.
                    return (Direction)m_excelWrapper.m_variableDirections[Index];
                }
                set
                {
                    m_excelWrapper.m_variableDirections[Index] = (int)value;
                    m_excelWrapper.Validate(true);
                }
            }


            // Define a custom type to store case definition names
            public ExcelWrapper.ExcelIndex ExcelIndex
            {
                get
                {
                    // Builds a new ExcelIndex on every read, so changing the returned object has
                    // no effect on the stored name.
                    return new ExcelWrapper.ExcelIndex(ExcelWrapper.LoadString(m_excelWrapper.m_variableIndexNames[Index]));
                }
                set
                {
                    m_excelWrapper.m_variableIndexNames[Index] = ExcelWrapper.StoreString(value.Name);
                    m_excelWrapper.Validate(true);
                }
            }


            public ValueType ValueType
            {
                get
                {
                    // Like Direction, this is a plain cast of the stored int, so -1 gives
                    // UNDEFINED.
                    return (ValueType)m_excelWrapper.m_variableTypes[Index];
                }
                set
                {
                    m_excelWrapper.m_variableTypes[Index] = (int)value;
                    m_excelWrapper.Validate(true);
                }
            }


			public bool ForceOutput
			{
				get
				{
					// Not included in IsCompleteAndValid.
					return m_excelWrapper.m_variableForcedOutput[Index];
				}
				set
				{
					m_excelWrapper.m_variableForcedOutput[Index] = value;
					m_excelWrapper.Validate(true);
				}
			}

			/// <summary>
			/// Returns the decoded name.
			/// </summary>
			public override string ToString() {
				return Name;
			}
		}

		/// <summary>
		/// Runs upgrade steps on m_wrapper, which the base VersionUtils.Updater supplies.
		/// </summary>
		public class Updater : VersionUtils.Updater<ExcelWrapper> {
			public override void UpdateFrom_12_to_13(Document document) {
				// Sets one false entry for each existing name, so this list lines up with the
				// other seven before any view is used.
				m_wrapper.m_variableForcedOutput = m_wrapper.m_variableNames.ConvertAll((string name) => false);
				foreach(ExcelVariable variable in m_wrapper.Variables) {
					// The length test is strictly greater than 9, so a call string that is exactly
					// "velocity." is left alone. Replace changes every occurrence: "velocity.x"
					// becomes "currentVelocity.x", and the name is changed the same way. Each
					// assignment commits through Validate(true).
					if(variable.CallString.Length > 9 && variable.CallString.Substring(0,9) == "velocity.") {
						variable.CallString = variable.CallString.Replace("velocity","currentVelocity");
						variable.Name = variable.Name.Replace("velocity","currentVelocity");
					} else if(variable.CallString.Length > 16 && variable.CallString.Substring(0,16) == "angularVelocity.") {
						// Example: "angularVelocity.z" becomes "currentAngularVelocity.z". Because
						// of the else, a string is changed by at most one of the two branches.
						variable.CallString = variable.CallString.Replace("angularVelocity","currentAngularVelocity");
						variable.Name = variable.Name.Replace("angularVelocity","currentAngularVelocity");
					}
				}
			}
			/// <summary>
			/// Passes straight through to the wrapper's own Commit.
			/// </summary>
			public override void Commit() {
				m_wrapper.Commit();
			}
		}
	}
}
