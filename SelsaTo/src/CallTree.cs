/*
 * Builds a graph of object types and their functions from an XML specification, then answers
 * questions about dotted call strings made of a type name followed by function names. The
 * constructor loads the XML and reads the unit definitions. It then registers every non-unit
 * element as an object type node and links each type's function elements to the node of the type
 * they return, so object and function nodes alternate along any path. Lookups resolve a call
 * string segment by segment from a type node, collecting units, access flags and value kinds,
 * while a separate walk enumerates every call string that ends in a scalar type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpaceClaim.Api.V251;
using System.Xml;
using SelsaTo.Wrappers.V1;

namespace SelsaTo
{
    public static class Extensions
    {
        /// <summary>
        /// True only when READ is set and WRITE is not. For example, READ_WRITE gives false,
        /// READ|REAL (5) gives true, and NONE gives false.
        /// </summary>
        public static bool IsReadOnly(this CallTree.FunctionType type)
        {
            return type.HasFlag(CallTree.FunctionType.READ) && !type.HasFlag(CallTree.FunctionType.WRITE);
        }
    }

    public class CallTree
    {
        /// <summary>
        /// Type names the XML uses for return types. Nodes with these names end call strings and
        /// decide the value-kind flags.
        /// </summary>
        const string AGX_TYPE_REAL = "Real";
        const string AGX_TYPE_VEC3 = "Vec3";
        const string AGX_TYPE_BOOL = "Bool";
        const string AGX_TYPE_UINT = "UInt";
        
        XmlDocument m_xml;
        XmlNode m_rootXmlNode;

        /// <summary>
        /// Unit definitions keyed by unit name. They are filled before any function is built so
        /// that each function's 'unit' attribute can be resolved.
        /// </summary>
        IDictionary<string, Unit> m_objectUnitMap;
        /// <summary>
        /// One node per object type, keyed by its XML 'name' attribute, which also becomes the
        /// node's Name, so a lookup by Name matches at most one entry.
        /// </summary>
        IDictionary<string, CallTreeNode> m_objectNodes;
        /// <summary>
        /// Nodes on the current recursion path of TraverseNodes. Each add is paired with a remove,
        /// so the set is empty again when a walk ends, and it stops the walk from looping through
        /// types that return each other.
        /// </summary>
        HashSet<CallTreeNode> m_traversalPath = new HashSet<CallTreeNode>();

        /// <summary>
        /// The two lowest bits describe access and the higher bits describe the value kind of the
        /// final return type. Values combine, so 7 means readable, writable and real.
        /// </summary>
        [Flags]
        public enum FunctionType
        {
            NONE = 0,
            READ = 1,
            WRITE = 2,
            READ_WRITE = 3,
            REAL = 4,
            BOOLEAN = 8,
            UINT = 16,
        }

        /// <summary>
        /// Segment-to-display-text map shared by all instances and created on first use by
        /// GetOrCreateStringMap.
        /// </summary>
        private static Dictionary<string, string> s_stringMap = null;

        /// <summary>
        /// Object nodes have function nodes as children, and each function node has exactly one
        /// child: the object node of its return type. Object nodes can therefore be shared by many
        /// functions, and cycles are possible.
        /// </summary>
        abstract class CallTreeNode
        {
            /// <summary>
            /// Set by BuildFunctionTree before it walks a type's functions. This means each type is
            /// built once, and recursion into a type that is already being built stops.
            /// </summary>
            public bool Marked;
            protected IList<CallTreeNode> childNodes;
            public XmlNode XmlNode;
            /// <summary>
            /// Starts true only for the Real type and is raised on parents while the tree is built,
            /// so it means a Real can be reached by following functions. Plot lookups follow only
            /// nodes that have it set.
            /// </summary>
            public bool PlotRelevant;
            public string Name;

            public CallTreeNode()
            {
                childNodes = new List<CallTreeNode>();
                this.Marked = false;
                PlotRelevant = false;
            }

            public void AddChild(CallTreeNode node)
            {
                childNodes.Add(node);
            }
            
            public IList<CallTreeNode> ChildNodes
            {
                get
                {
                    return childNodes;
                }
            }
        }

        class FunctionTreeNode : CallTreeNode
        {
            /// <summary>
            /// Unit named by the function's 'unit' attribute, or null when the attribute is absent.
            /// Lookups keep the last non-null unit along a call chain.
            /// </summary>
            public Unit Unit;
            /// <summary>
            /// READ when the XML element has a getCommand attribute, WRITE when it has a setCommand
            /// attribute.
            /// </summary>
            public FunctionType FunctionType;
            /// <summary>
            /// The 'type' attribute as written, which equals the Name of this node's child.
            /// </summary>
            public string TypeString;

            public FunctionTreeNode() : base()
            {
                this.FunctionType = FunctionType.NONE;
            }

            /// <summary>
            /// The single child added at build time is the return type node, so this yields the
            /// return type's name.
            /// </summary>
            public string ReturnType()
            {
                return this.ChildNodes.First().Name;
            }
        }

        class ObjectTreeNode : CallTreeNode
        {
            public ObjectTreeNode() : base()
            {
            }
        }

        public class Unit
        {
            public string Name;
            public double RangeMin;
            public double RangeMax;
            public bool MinInclusive;
            public bool MaxInclusive;
            public double DefaultValue;
            public string UnitString;

            /// <summary>
            /// Returns a fresh instance on each access, with empty name and text and every numeric
            /// field at zero.
            /// </summary>
            public static Unit NoUnit
            {
                get
                {
                    return new Unit() { Name = "", UnitString = ""};
                }
            }

            public Unit()
            {
            }

            public bool IsTime
            {
                get
                {
                    // Exact, case-sensitive match on the unit element named "time".
                    return this.Name == "time";
                }
            }
        }

        public class FunctionState
        {
            public bool IsComplete;
            public string Name;
            public Unit Unit;
            /// <summary>
            /// Start and end of the segment that failed to resolve; stays null when every
            /// intermediate segment resolved.
            /// </summary>
            public Tuple<int, int> ErrorPart;
            /// <summary>
            /// Names of plot-relevant functions at the last level that begin with the last segment.
            /// </summary>
            public List<string> AutoCompleteSuggestions;

            public FunctionState()
            {
                this.AutoCompleteSuggestions = new List<string>();
            }
        }


        public CallTree(string xml)
        {
            m_xml = new XmlDocument();
            // Throws on malformed XML text, before any tree state is built.
            m_xml.LoadXml(xml);

            // The document's last top-level node is taken as the root element, which passes over a
            // leading XML declaration.
            m_rootXmlNode = m_xml.LastChild;

            m_objectUnitMap = new Dictionary<string, Unit>();
            m_objectNodes = new Dictionary<string, CallTreeNode>();

            // Parsing is eager. Errors inside a type's functions are logged by BuildFunctionTree,
            // but a malformed unit element throws out of this constructor.
            ParseXMLAndBuildTree();
        }

        /// <summary>
        /// Resolves the call string like GetPlotFunctionStateFromString but without the
        /// plot-relevance filter, returning the default of the last unit seen. For example, if
        /// "velocity" has a unit with default 1 and "x" has none, "velocity.x" gives 1; with no
        /// units anywhere the result is 0.0.
        /// </summary>
        public double GetDefaultValueFromString(string objectType, string call)
        {
            var split = call.Split('.');
            CallTreeNode treeNode = null;

            // Find the correct type
            foreach (var node in this.m_objectNodes)
            {
                if (node.Value.Name == objectType)
                {
                    treeNode = node.Value;
                }
            }

            if (treeNode == null)
            {
                throw new Exception("Unknown object type " + objectType);
            }

            // Traverse tree to find function that matches call string
            int indexErrorStart = 0;
            // The type name as the first segment is optional. For objectType "RigidBody",
            // "RigidBody.velocity" and "velocity" resolve the same way.
            int offset = split[0] == treeNode.Name ? 1 : 0;

            double defaultValue = 0.0;

            for (int i = offset; i < split.Length - 1; i++)
            {
                CallTreeNode subNode = null;
                string word = split[i];

                // Find the correct sub-type
                foreach (var node in treeNode.ChildNodes)
                {
                    if (node.Name == word)
                    {
                        subNode = node;
                    }
                }

                if (subNode == null)
                {
                    // An unknown intermediate segment ends the walk with the default gathered so
                    // far instead of failing.
                    return defaultValue;
                }

                FunctionTreeNode functionNode = subNode as FunctionTreeNode;
                if (functionNode.Unit != null)
                {
                    defaultValue = functionNode.Unit.DefaultValue;
                }

                // Steps from the matched function to its return type node, whose children are the
                // next level of functions.
                treeNode = subNode.ChildNodes.First();
                indexErrorStart += word.Length;
            }

            string lastWord = split[split.Length - 1];
            foreach (var node in treeNode.ChildNodes)
            {
                var functionNode = node as FunctionTreeNode;
                if (node.Name.StartsWith(lastWord))
                {
                    // Only an exact name match that carries a unit replaces the default; the
                    // prefix test alone changes nothing.
                    if (node.Name == lastWord && functionNode.Unit != null)
                    {
                        defaultValue = functionNode.Unit.DefaultValue;
                    }
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Intermediate segments must name plot-relevant functions, while the last segment is used
        /// as a prefix for suggestions. IsComplete becomes true only on an exact match. For
        /// example, "velocity." splits into "velocity" and "". Since every name starts with "", all
        /// plot-relevant functions of velocity's return type are suggested and the state stays
        /// incomplete.
        /// </summary>
        public FunctionState GetPlotFunctionStateFromString(string objectType, string call)
        {
            FunctionState state = new FunctionState();

           
            var split = call.Split('.');
            CallTreeNode treeNode = null;
            
            // Find the correct type
            foreach(var node in this.m_objectNodes)
            {
                if(node.Value.Name == objectType)
                {
                    treeNode = node.Value;
                }
            }

            if(treeNode == null)
            {
                throw new Exception("Unknown object type " + objectType);
            }

            // Traverse tree to find function that matches call string
            int indexErrorStart = 0;
             // A leading segment equal to the type name is skipped, so it may be given or left
             // out.
             int offset = split[0] == treeNode.Name ? 1 : 0;
            Unit unit = null;
            for (int i = offset; i < split.Length - 1; i++)
            {
                CallTreeNode subNode = null;
                string word = split[i];
                
                // Find the correct sub-type
                foreach(var node in treeNode.ChildNodes)
                {
                    if(node.PlotRelevant && node.Name == word)
                    {
                        subNode = node;
                    }
                }

                if(subNode == null)
                {
                    // On the first unresolved segment, only ErrorPart and IsComplete are set; Name
                    // and Unit stay empty.
                    state.ErrorPart = new Tuple<int, int>(indexErrorStart, indexErrorStart + word.Length);
                    state.IsComplete = false;
                    return state;
                }

                FunctionTreeNode functionNode = subNode as FunctionTreeNode;
                if (functionNode.Unit != null)
                {
                    // Keeps the innermost unit found so far, so a unit on a deeper function
                    // overrides one higher in the chain.
                    unit = functionNode.Unit;
                }

                treeNode = subNode.ChildNodes.First();
                indexErrorStart += word.Length;
            }

            string lastWord = split[split.Length - 1];
            foreach (var node in treeNode.ChildNodes)
            {
                var functionNode = node as FunctionTreeNode;
                if (node.PlotRelevant && node.Name.StartsWith(lastWord))
                {
                    state.AutoCompleteSuggestions.Add(node.Name);

                    // First() is the function's return type node; an exact match also requires it
                    // to be plot relevant.
                    if (node.ChildNodes.First().PlotRelevant && node.Name == lastWord)
                    {
                        state.IsComplete = true;
                        if (functionNode.Unit != null)
                        {
                            unit = functionNode.Unit;
                        }
                    }
                }
            }

            // Name is filled from the display text of each segment even when the call is not
            // complete.
            state.Name = GetNameFromCallString(call);

            if (unit != null)
            {
                state.Unit = unit;
            }

            return state;
        }
        
        /// <summary>
        /// Depth-first walk that appends function names and dots, recording the string whenever a
        /// function's return type is a Real, Bool or UInt leaf.
        /// </summary>
        private void TraverseNodes(CallTreeNode callTreeNode, string currentCallString, List<string> callStrings)
        {
            foreach (var node in callTreeNode.ChildNodes)
            {
                var newNode = node;

                // Function nodes always have a return-type child, so a childless node here is a
                // leaf object type. Leaf types other than these three are dropped.
                if (node.ChildNodes.Count == 0)
                {
                    if(newNode.Name == AGX_TYPE_REAL || newNode.Name == AGX_TYPE_BOOL || newNode.Name == AGX_TYPE_UINT)
                        callStrings.Add(currentCallString);
                }
                else
                {
                    var callstring = currentCallString;
                    // Function names extend the string and object nodes add the separator. For
                    // example, "velocity" followed by its return type gives "velocity.", and then
                    // "velocity.x".
                    if (node is FunctionTreeNode)
                    {
                       callstring += node.Name;
                    }
                    else
                    {
                        callstring += ".";
                    }


                    // Skips a node already on the current path, which breaks cycles between types.
                    // Removing it afterwards lets the same node appear again in other branches.
                    if (!m_traversalPath.Add(node))
                    {
                        continue;
                    }

                    TraverseNodes(node, callstring, callStrings);
                    m_traversalPath.Remove(node);
                }
            }
        }

        /// <summary>
        /// The returned strings omit the type name itself and follow the order of function elements
        /// in the XML. The list is empty when no path from the type reaches a scalar, and an
        /// unknown type throws.
        /// </summary>
        public List<string> GetAllCallStringsUnderObjectType(string objectType)
        {
            List<string> callStrings = new List<string>();

            CallTreeNode treeNode = null;

            // Find the correct type
            foreach (var node in this.m_objectNodes)
            {
                if (node.Value.Name == objectType)
                {
                    treeNode = node.Value;
                }
            }

            if (treeNode == null)
            {
                throw new Exception("Unknown object type " + objectType);
            }

            string currentCallString = "";
            TraverseNodes(treeNode, currentCallString, callStrings);

            return callStrings;
        }

        /// <summary>
        /// The first segment must be the object type name. The last segment resolves to the child
        /// with that exact name when one exists; otherwise it is matched by prefix and the first
        /// child in document order wins. callChain holds every function walked, even when null is
        /// returned.
        /// </summary>
        FunctionTreeNode FindFunctionTreeNodeFromCallString(string callstring, out IList<FunctionTreeNode> callChain)
        {
            callChain = new List<FunctionTreeNode>();
            var split = callstring.Split('.');
            // Because the type is looked up by this first segment, the loop below always starts at
            // index 1.
            var objectType = split[0];

            CallTreeNode treeNode = null;
            
            // Find the correct type
            foreach (var node in this.m_objectNodes)
            {
                if (node.Value.Name == objectType)
                {
                    treeNode = node.Value;
                }
            }

            if (treeNode == null)
            {
                throw new Exception("Unknown object type " + objectType);
            }

            // Traverse tree to find function that matches call string
            int indexErrorStart = 0;
            Unit unit = null;
            for (int i = split[0] == treeNode.Name ? 1 : 0; i < split.Length - 1; i++)
            {
                CallTreeNode subNode = null;
                string word = split[i];

                // Find the correct sub-type
                foreach (var node in treeNode.ChildNodes)
                {
                    // Intermediate segments must be plot relevant; the last segment is matched
                    // without that filter.
                    if (node.PlotRelevant && node.Name == word)
                    {
                        subNode = node;
                    }
                }

                if (subNode == null)
                {
                    return null;
                }

                FunctionTreeNode functionNode = subNode as FunctionTreeNode;
                if (functionNode.Unit != null)
                {
                    unit = functionNode.Unit;
                }

                // Each function is recorded before stepping on, so callers see the partial chain
                // even when a later segment fails.
                callChain.Add(functionNode);
                treeNode = subNode.ChildNodes.First();
                indexErrorStart += word.Length;
            }

            string lastWord = split[split.Length - 1];
            foreach (var node in treeNode.ChildNodes)
            {
                var functionNode = node as FunctionTreeNode;
                // Example: for last segment "spe" with children "speed" and then "speedLimit",
                // "speed" is returned by prefix; for "speed", the exact match wins even if
                // "speedLimit" comes first.
                if (node.Name == lastWord || (node.Name.StartsWith(lastWord) && !treeNode.ChildNodes.Any(n => n.Name == lastWord)))
                {
                    callChain.Add(functionNode);
                    return functionNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Return types whose functions still count as writable in a chain even without a
        /// setCommand.
        /// </summary>
        public bool AllowedWriteException(string typeName)
        {
            return typeName == "LinearMotor" ||
                typeName == "AngularMotor" ||
                typeName == "LinearRange" || 
                typeName == "AngularRange" ||
                typeName == "LinearSpring" ||
                typeName == "AngularSpring";
        }

        /// <summary>
        /// READ survives only if every function in the chain has a get command. WRITE survives only
        /// if every function has a set command or returns one of the allowed types. The final
        /// return type then adds REAL, BOOLEAN or UINT. For example, "motor" (get only, returning
        /// LinearMotor) then "speed" (get and set, returning Real) gives 7; if motor returned
        /// another type the result would be 5.
        /// </summary>
        public FunctionType GetFunctionTypeFromCallString(string callstring)
        {
            IList<FunctionTreeNode> callChain;
            FunctionTreeNode functionNode = FindFunctionTreeNodeFromCallString(callstring, out callChain);
            if (functionNode != null)
            {
                FunctionType functionType = FunctionType.READ_WRITE;

                foreach (var node in callChain)
                {
                    // Function node in call chain is not readable
                    if (!node.FunctionType.HasFlag(FunctionType.READ))
                    {
                        functionType &= ~FunctionType.READ;
                    }

                    // Function node in call chain is not writable
                    if (!node.FunctionType.HasFlag(FunctionType.WRITE) && !AllowedWriteException(node.ReturnType()))
                    {
                        functionType &= ~FunctionType.WRITE;
                    }
                }

                var callTreeNodes = functionNode.ChildNodes;

                // Function nodes carry exactly one child, so this holds whenever the string
                // resolved. Other return types, such as Vec3, add no kind flag.
                if (callTreeNodes.Count == 1)
                {
                    var node = callTreeNodes[0];

                    if (node.Name == AGX_TYPE_REAL)
                    {
                        functionType |= FunctionType.REAL;
                    }
                    else if (node.Name == AGX_TYPE_BOOL)
                    {
                        functionType |= FunctionType.BOOLEAN;
                    }
                    else if (node.Name == AGX_TYPE_UINT)
                    {
                        functionType |= FunctionType.UINT;
                    }
                }

                return functionType;

            }

            // Unresolved strings give NONE, while an unknown type name throws from the lookup.
            return FunctionType.NONE;
        }

        /// <summary>
        /// Returns the last non-null unit along the resolved chain, including the final function.
        /// It is null when the string does not resolve or no function in the chain has a unit.
        /// </summary>
        public Unit GetFunctionUnitFromCallString(string callstring)
        {
            IList<FunctionTreeNode> callChain;
            FunctionTreeNode functionNode = FindFunctionTreeNodeFromCallString(callstring, out callChain);
            Unit unit = null;

            if (functionNode != null)
            {
                foreach (var node in callChain)
                {
                    if (node.Unit != null)
                    {
                        unit = node.Unit;
                    }
                }
            }

            return unit;
        }

        /// <summary>
        /// Checks every function walked, including the partial chain of an unresolved string, so
        /// passing through any Vec3-returning function makes the string a vector. An unknown type
        /// name still throws.
        /// </summary>
        public bool IsVector(string callstring)
        {
            bool isVector = false;

            IList<FunctionTreeNode> callChain;
            FindFunctionTreeNodeFromCallString(callstring, out callChain);

            foreach (var node in callChain)
            {
                isVector |= node.TypeString == AGX_TYPE_VEC3;
            }

            return isVector;
        }

        /// <summary>
        /// Presence of the attribute is enough; its value is not inspected.
        /// </summary>
        bool HasValidGetCommand(XmlNode node)
        {
            return node.Attributes["getCommand"] != null;
        }

        bool HasValidSetCommand(XmlNode node)
        {
            return node.Attributes["setCommand"] != null;
        }

        /// <summary>
        /// Recurses into each return type before copying its PlotRelevant flag upward, so the flag
        /// is settled for types reached for the first time.
        /// </summary>
        void BuildFunctionTree(ObjectTreeNode treeNode, FunctionType parentFunctionType)
        {
            try
            {
                if (treeNode.Marked)
                {
                    return;
                }
                else
                {
                    treeNode.Marked = true;
                }

                // Only 'function' child elements become function nodes; any other children are
                // ignored.
                var childNodes = treeNode.XmlNode.ChildNodes;

                foreach (XmlNode childNode in childNodes)
                {
                    if (IsValidFunctionNode(childNode))
                    {
                        string returnType = childNode.Attributes["type"].Value;
                        string functionName = childNode.Attributes["name"].Value;
                        FunctionType functionType = FunctionType.NONE;

                        if (HasValidGetCommand(childNode))
                        {
                            functionType |= FunctionType.READ;
                        }

                        if (HasValidSetCommand(childNode))
                        {
                            functionType |= FunctionType.WRITE;
                        }

                        // The return type must be a registered object type. A missing key throws,
                        // and the catch below turns that into a warning and stops adding this
                        // type's remaining functions.
                        ObjectTreeNode childObjectTreeNode = m_objectNodes[returnType] as ObjectTreeNode;

                        FunctionTreeNode functionTreeNode = new FunctionTreeNode();
                        functionTreeNode.Name = functionName;
                        functionTreeNode.AddChild(childObjectTreeNode);
                        functionTreeNode.XmlNode = childNode;
                        functionTreeNode.FunctionType = functionType;
                        functionTreeNode.TypeString = returnType;

                        treeNode.AddChild(functionTreeNode);

                        if (childNode.Attributes["unit"] != null)
                        {
                            var unitString = childNode.Attributes["unit"].Value;
                            // An unknown unit name throws in the same way and is handled by the
                            // same catch.
                            functionTreeNode.Unit = m_objectUnitMap[childNode.Attributes["unit"].Value];
                        }

                        // Returns at once for types already marked, which covers both finished
                        // types and types still on the recursion stack.
                        BuildFunctionTree(childObjectTreeNode, functionType);

                        // Plot relevance flows up from the return type to both the function and
                        // the type that owns it.
                        treeNode.PlotRelevant |= childObjectTreeNode.PlotRelevant;
                        functionTreeNode.PlotRelevant |= childObjectTreeNode.PlotRelevant;
                    }
                }
            }
            catch(Exception e)
            {
                // Exceptions are logged, not rethrown, so construction completes with whatever
                // part of the tree was built.
                Logger.WarnUser(null, "Could not build function tree from XML specification. Please check the functionTree XML file. Exception: " + e.ToString());
            }
        }

        /// <summary>
        /// Accepts "+inf" and "-inf" literally. Any other text goes through Double.TryParse with
        /// the current culture, which leaves result at 0 on failure.
        /// </summary>
        bool ParseRanges(string value, out double result)
        {
            if (value == "+inf")
            {
                result = double.PositiveInfinity;
                return true;
            }
            else if (value == "-inf")
            {
                result = double.NegativeInfinity;
                return true;
            }

            result = 0.0;
            double val = 0.0;
            var b = Double.TryParse(value, out val);
            result = val;
            return b;
        }

        void CreateUnitNodes()
        {
            // Reads each 'unit' element directly under the root. It needs name, rangeMin,
            // rangeMax, minInclusive, maxInclusive, default and text attributes; a missing one
            // makes the indexer return null and the .Value read throws. Bad values only log
            // warnings.
            foreach(XmlNode node in m_rootXmlNode.ChildNodes)
            {
                if(node is XmlElement && node.Name == "unit")
                {
                    Unit unit = new Unit();

                    unit.Name = node.Attributes["name"].Value;
                    var b = UnitHelper.TryParse(node.Attributes["rangeMin"].Value, null, out unit.RangeMin, new Utils.Physics.Interval(double.NegativeInfinity, double.PositiveInfinity, true, true));
                    if(!b)
                    {
                        Logger.Warning(null, "Could not parse property 'rangeMin' in unit '" + unit.Name + "' properly. Please check unit definition xml file.");
                    }

                    b = UnitHelper.TryParse(node.Attributes["rangeMax"].Value, null, out unit.RangeMax, new Utils.Physics.Interval(double.NegativeInfinity, double.PositiveInfinity, true, true));
                    if (!b)
                    {
                        Logger.Warning(null, "Could not parse property 'rangeMax' in unit '" + unit.Name + "' properly. Please check unit definition xml file.");
                    }

                    b = bool.TryParse(node.Attributes["minInclusive"].Value, out unit.MinInclusive);
                    if (!b)
                    {
                        Logger.Warning(null, "Could not parse property 'minInclusive' in unit '" + unit.Name + "' properly. Please check unit definition xml file.");
                    }

                    b = bool.TryParse(node.Attributes["maxInclusive"].Value, out unit.MaxInclusive);
                    if (!b)
                    {
                        Logger.Warning(null, "Could not parse property 'maxInclusive' in unit '" + unit.Name + "' properly. Please check unit definition xml file.");
                    }

                    // The default is parsed against an interval built from the range and
                    // inclusiveness read just above, so those four fields must be read first.
                    b = UnitHelper.TryParse(node.Attributes["default"].Value, null, out unit.DefaultValue, new Utils.Physics.Interval(unit.RangeMin, unit.RangeMax, unit.MinInclusive, unit.MaxInclusive));
                    if (!b)
                    {
                        Logger.Warning(null, "Could not parse property 'default' in unit '" + unit.Name + "' properly. Please check unit definition xml file.");
                    }

                    unit.UnitString = node.Attributes["text"].Value;

                    // A repeated unit name replaces the earlier definition.
                    m_objectUnitMap[unit.Name] = unit;
                }
            }
        }

        bool IsValidObjectNode(XmlNode objectXmlNode)
        {
            // Any element other than 'unit' counts as an object type, whatever its tag name, while
            // text and comment nodes are skipped.
            if (!(objectXmlNode is XmlElement))
                return false;
            if (objectXmlNode.Name == "unit")
                return false;

            return true;
        }

        bool IsValidFunctionNode(XmlNode objectXmlNode)
        {
            if (!(objectXmlNode is XmlElement))
                return false;
            if (objectXmlNode.Name == "function")
                return true;

            return false;
        }

        void MapObjectNodes(XmlNode objectXmlNode)
        {
            ObjectTreeNode objectNode = new ObjectTreeNode();

            if (!IsValidObjectNode(objectXmlNode))
            {
                return;
            }

            string name = objectXmlNode.Attributes["name"].Value;
            // A repeated type name replaces the earlier node in the map.
            m_objectNodes[name] = objectNode;

            objectNode.Name = name;
            objectNode.XmlNode = objectXmlNode;

            if(objectNode.Name == AGX_TYPE_REAL)
            {
                // Real is the only seed of plot relevance; BuildFunctionTree spreads it to every
                // type that can reach Real.
                objectNode.PlotRelevant = true;
            }
        }

        void ParseXMLAndBuildTree()
        {
            // Units come first because building functions looks them up. All types are mapped
            // before any is built because a function may return a type declared later in the XML.
            CreateUnitNodes();
            
            var childNodes = m_rootXmlNode.ChildNodes;
            foreach (XmlNode node in childNodes)
            {
                MapObjectNodes(node);
            }

            foreach (var objectTreeNode in this.m_objectNodes.Values)
            {
                // Types already built through recursion are skipped by their Marked flag.
                BuildFunctionTree(objectTreeNode as ObjectTreeNode, FunctionType.READ_WRITE);
            }
        }

        public static Dictionary<string, string> GetOrCreateStringMap()
        {
            // Built once on the first call and then shared.
            if (s_stringMap == null)
            {
                s_stringMap = new Dictionary<string, string>();

                // Some keys are assigned twice, and the later assignment wins. For example,
                // motorLinear ends with MotorText rather than LinearMotorOptions.
                s_stringMap["enable"] = Properties.Resources.EnablePropertyText;
                s_stringMap["velocity"] = Properties.Resources.RigidBodyInitialVelocityOptions;
                s_stringMap["angularVelocity"] = Properties.Resources.RigidBodyInitialAngularVelocityOptions;
                s_stringMap["currentVelocity"] = Properties.Resources.RigidBodyInitialVelocityOptions;
                s_stringMap["currentAngularVelocity"] = Properties.Resources.RigidBodyInitialAngularVelocityOptions;
                s_stringMap["force"] = Properties.Resources.ForceText;
                s_stringMap["torque"] = Properties.Resources.TorqueText;
                s_stringMap["relForce"] = Properties.Resources.ForceText;
                s_stringMap["relNormalForce"] = Properties.Resources.NormalForceText;
                s_stringMap["relTangentialForce"] = Properties.Resources.FrictionForceText;
                s_stringMap["position"] = Properties.Resources.PositionPropertyText;
                s_stringMap["angle"] = Properties.Resources.AnglePropertyText;
                s_stringMap["rotation"] = Properties.Resources.RotationPropertyText;
                s_stringMap["compliance"] = " 1 / " + Properties.Resources.Elasticity;
                s_stringMap["elasticity"] = Properties.Resources.Elasticity;
                s_stringMap["translation"] = Properties.Resources.TranslationPropertyText;
                s_stringMap["motor"] = Properties.Resources.MotorText;
                s_stringMap["spring"] = Properties.Resources.SpringText;
                s_stringMap["range"] = Properties.Resources.RangeText;
                s_stringMap["motorLinear"] = Properties.Resources.LinearMotorOptions;
                s_stringMap["motorAngular"] = Properties.Resources.AngularMotorOptions;
                s_stringMap["springLinear"] = Properties.Resources.LinearSpringOptions;
                s_stringMap["springAngular"] = Properties.Resources.AngularSpringOptions;
                s_stringMap["rangeLinear"] = Properties.Resources.LinearRangeOptions;
                s_stringMap["rangeAngular"] = Properties.Resources.AngularRangeOptions;
                s_stringMap["damping"] = Properties.Resources.DampingText;
                s_stringMap["torqueLimit"] = Properties.Resources.TorqueLimitText;
                s_stringMap["forceLimit"] = Properties.Resources.ForceLimitText;
                s_stringMap["speed"] = Properties.Resources.TargetSpeedText;
                s_stringMap["currentSpeed"] = Properties.Resources.CurrentSpeedText;
                s_stringMap["currentSpeedLinear"] = Properties.Resources.LinearPropertyText + " " + Properties.Resources.SpeedText;
                s_stringMap["currentSpeedAngular"] = Properties.Resources.AngularPropertyText + " " + Properties.Resources.SpeedText;
                s_stringMap["x"] = "X";
                s_stringMap["y"] = "Y";
                s_stringMap["z"] = "Z";
                s_stringMap["w"] = "W";
                s_stringMap["magnitude"] = Properties.Resources.Magnitude;
                s_stringMap["min"] = Properties.Resources.MinString;
                s_stringMap["max"] = Properties.Resources.MaxString;
                s_stringMap["violation"] = Properties.Resources.ViolationText;
                s_stringMap["currentLength"] = Properties.Resources.CurrentLengthPropertyText;
                s_stringMap["time"] = Properties.Resources.OperationTimeText;
                s_stringMap["acceleration"] = Properties.Resources.LinearPropertyText + " " + Properties.Resources.AccelerationText;
                s_stringMap["angularAcceleration"] = Properties.Resources.AngularAccelerationText;
                s_stringMap["body1Force"] = Properties.Resources.BodyPropertyText + " 1 " + Properties.Resources.ForceText;
                s_stringMap["body2Force"] = Properties.Resources.BodyPropertyText + " 2 " + Properties.Resources.ForceText;
                s_stringMap["body1Torque"] = Properties.Resources.BodyPropertyText + " 1 " + Properties.Resources.TorqueText;
                s_stringMap["body2Torque"] = Properties.Resources.BodyPropertyText + " 2 " + Properties.Resources.TorqueText;
                s_stringMap["constraintForce"] = "Constraint force";
                s_stringMap["constraintTorque"] = "Constraint torque";
                s_stringMap["forcesgroup"] = Properties.Resources.ForcesText;
                s_stringMap["torquesgroup"] = Properties.Resources.TorquesText;
                s_stringMap["currentForce"] = Properties.Resources.ForceText;
                s_stringMap["currentTorque"] = Properties.Resources.TorqueText;
                // These reassign keys set earlier, replacing the linear and angular option texts
                // with the plain motor, range and spring texts.
                s_stringMap["motorLinear"] = Properties.Resources.MotorText;
                s_stringMap["rangeLinear"] = Properties.Resources.RangeText;
                s_stringMap["springLinear"] = Properties.Resources.SpringText;
                s_stringMap["motorAngular"] = Properties.Resources.MotorText;
                s_stringMap["rangeAngular"] = Properties.Resources.RangeText;
                s_stringMap["springAngular"] = Properties.Resources.SpringText;

                s_stringMap["motor"] = Properties.Resources.MotorText;
                s_stringMap["range"] = Properties.Resources.RangeText;
                s_stringMap["spring"] = Properties.Resources.SpringText;
            }


            return s_stringMap;
        }

        /// <summary>
        /// Joins each segment's display text with single spaces. Segments absent from the map add
        /// nothing but keep their separator. For example, "RigidBody.velocity.x" gives an empty
        /// first part, a space, the velocity text, a space and "X", so the result starts with a
        /// space.
        /// </summary>
        public static string GetNameFromCallString(string callstring)
        {
            var names = callstring.Split('.');
            var message = "";
            var map = GetOrCreateStringMap();

            for (int i = 0; i < names.Length; i++)
            {
                var name = names[i];
                
                if (map.ContainsKey(name))
                {
                    message += map[name];
                }

                if (i != names.Length - 1)
                {
                    message += " ";
                }
            }

            return message;
        }


        /// <summary>
        /// Maps a custom object to the type name used as an object element name in the XML.
        /// Constraints supply their own name from their wrapper, while an unrecognized type or a
        /// constraint without a wrapper gives an empty string.
        /// </summary>
        public static string GetTypeStringFromCustomObject(ICustomObject cObj)
        {
            string objectType = "";

            if (cObj.Type == RigidBodyWrapper.Type)
            {
                objectType = "RigidBody";
            }
            else if (cObj.Type == ConstraintWrapper.Type)
            {
                ConstraintWrapper constraint = ConstraintWrapper.TryGetWrapper(cObj, false);

                if (constraint != null)
                {
                    objectType = constraint.AgXTypeName;
                }
            }
            else if (cObj.Type == SimulationWrapper.Type)
            {
                objectType = "Simulation";
            }
            else if (cObj.Type == ObserverWrapper.Type)
            {
                objectType = "ObserverFrame";
            }
            else if (cObj.Type == ConveyorBeltWrapper.Type)
            {
                objectType = "SurfaceVelocityConveyorBelt";
            }

            return objectType;
        }
    }
}
