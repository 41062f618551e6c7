/*
 * Builds and configures an agx simulation from the document's dynamics objects and registers each
 * created agx object in the shared SimulationData, keyed by its document subject, so later steps
 * can find it. The Setup methods each handle one kind of object: simulation-wide settings, rigid
 * bodies (with their geometries, conveyors and emitter or sensor couplings), cables, constraints
 * with their timed controller actions, observers, particle systems, emitters, sensors, plots,
 * Python scripts and spreadsheet links. Order matters because later steps look up what earlier
 * ones stored; constraints, cables, observers and plot curves all resolve bodies through
 * GetAgxBody. The GetDefaultValue family parses dotted call strings to read values from the
 * document wrappers without a running simulation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using SpaceClaim.Api.V251.Geometry;
using SelsaTo.Wrappers.V1;
using static SelsaTo.Extensibility.ModificationManager;

namespace SelsaTo
{
	/// <summary>
	/// Has no fields of its own. Every piece of state lives in SimulationData, DynamicsObjects, the
	/// wrappers, or the global agx configuration that a method is given or reaches.
	/// </summary>
	public static class PhysicsUtils
	{
		/// <summary>
		/// Tests minimum first, then maximum, and otherwise returns val; Clamp(12, 0, 10) gives 10.
		/// If minimum is greater than maximum, a value below minimum still returns minimum because
		/// that test comes first.
		/// </summary>
		public static int Clamp(int val, int minimum, int maximum)
		{
			return val < minimum
				? minimum
					: val > maximum
					? maximum
						: val;
		}

		/// <summary>
		/// Follows the same rule as the integer overload, so Clamp(-0.5, 0.0, 1.0) returns 0.0. A
		/// NaN val is returned unchanged because both comparisons are false.
		/// </summary>
		public static double Clamp(double val, double minimum, double maximum) { return val < minimum ? minimum : val > maximum ? maximum : val; }

		/// <summary>
		/// Compares the squared difference with the squared tolerance, which is the same as testing
		/// |valA - valB| &lt; maxDiff without Math.Abs. With maxDiff 1e-9 the bound becomes 1e-18.
		/// Returns true when the two values are close.
		/// </summary>
		private static bool DiffValues(double valA, double valB, double maxDiff)
		{
			return (valA - valB) * (valA - valB) < maxDiff*maxDiff;
		}

		/// <summary>
		/// Expects nine values in row-major order, and fewer than nine throws
		/// IndexOutOfRangeException. Returns false at the first failed check, so the agx matrix is
		/// only built once the tensor is symmetric.
		/// </summary>
		public static bool IsLegalInertia(double[] inertia)
		{
			// The index pairs (1,3), (2,6) and (5,7) are the mirrored off-diagonal elements
			// (0,1)/(1,0), (0,2)/(2,0) and (1,2)/(2,1). A pair that differs by 1e-9 or more
			// rejects the tensor.
			if (!DiffValues(inertia[1], inertia[3], 1e-9)) return false;
			if (!DiffValues(inertia[2], inertia[6], 1e-9)) return false;
			if (!DiffValues(inertia[5], inertia[7], 1e-9)) return false;

			// The final decision is left to agx's symmetric positive definite matrix type, whose
			// isValid result becomes the return value.
			var spdInertia = new agx.SPDMatrix3x3(inertia[0], inertia[1], inertia[2],
					inertia[3], inertia[4], inertia[5],
					inertia[6], inertia[7], inertia[8]);
			if (!spdInertia.isValid()) return false;

			return true;
		}

		/// <summary>
		/// Writes a ContactMode value into the global agx configuration under the AgX and
		/// GranularBodySystem scopes, creating each scope when it is missing. The configuration is
		/// process-wide, so the value is not tied to this one simulation object.
		/// </summary>
		public static void SetGranularContactMode(Wrappers.V1.SimulationWrapper settings)
		{
			if (!agx.ConfigSingleton.settings().exist("AgX")) agx.ConfigSingleton.settings().add("AgX");
			// The two pushes descend into nested scopes so the key is stored under AgX and then
			// GranularBodySystem; the pop at the end leaves the scope.
			agx.ConfigSingleton.settings().push("AgX");

			if (!agx.ConfigSingleton.settings().exist("GranularBodySystem")) agx.ConfigSingleton.settings().add("GranularBodySystem");
			agx.ConfigSingleton.settings().push("GranularBodySystem");

			var hasRollingResistance = settings.UseRollingResistance;
			var hasTwistingResistance = settings.UseTwistingResistance;
			// Rolling and twisting resistance together give 4, rolling alone gives 3, and anything
			// without rolling gives 2. Twisting resistance without rolling resistance therefore
			// does not change the mode.
			var mode = hasRollingResistance ? (hasTwistingResistance ? 4
							   : /* else */ 3)
						   : /* else */ 2;

			// A missing key is first added with the mode and then set again, so the stored value
			// ends up as mode whether or not the key existed before.
			if (!agx.ConfigSingleton.settings().exist("ContactMode")) agx.ConfigSingleton.settings().add("ContactMode", mode);
			agx.ConfigSingleton.settings().set("ContactMode", mode);
			agx.ConfigSingleton.settings().pop(agxCFG.ConfigScript.StructSelection.JSON_STRUCTURE);
		}

		/// <summary>
		/// For each non-null group pair in the document, turns collisions between the two named
		/// groups on or off in the agx space according to ShouldCollide. Geometries get their group
		/// names in SetGeometrySettings and emitters in SetEmitterSettings, so the names must match
		/// exactly.
		/// </summary>
		public static void SetupCollisionGroupManager(SimulationData simulationData, Wrappers.V1.SimulationWrapper settings, DynamicsObjects dos)
		{
			foreach (var pair in dos.GeomGroupManager.GroupPairs)
			{
				if (pair != null)
				{
					// Each pair and its two groups are custom document objects. The wrappers
					// expose the group names and the collide flag read below.
					var wrapper = SpaceClaim.Api.V251.CustomWrapper<Wrappers.V1.GroupPairWrapper>.GetWrapper(pair);
					var group1 = SpaceClaim.Api.V251.CustomWrapper<Wrappers.V1.GroupWrapper>.GetWrapper(wrapper.Group1 as SpaceClaim.Api.V251.CustomObject);
					var group2 = SpaceClaim.Api.V251.CustomWrapper<Wrappers.V1.GroupWrapper>.GetWrapper(wrapper.Group2 as SpaceClaim.Api.V251.CustomObject);

					// setEnablePair works on group names rather than on geometries, so geometries
					// added to these groups at another time are covered too.
					simulationData.Simulation.getSpace().setEnablePair(group1.Name, group2.Name, wrapper.ShouldCollide);
				}
			}
		}

		/// <summary>
		/// Applies simulation-wide settings from the simulation wrapper: gravity, time step, solver
		/// iterations, GPU use and coloring helpers. When a particle system exists and the granular
		/// license is active, it also applies the granular solver options. isUndoOrRedoStep skips
		/// the one write-back to the wrapper, so replayed history steps leave the stored journal
		/// stride unchanged.
		/// </summary>
		public static void SetupSimulationSettings(SimulationData simulationData, Wrappers.V1.SimulationWrapper settings, DynamicsObjects dos, bool isUndoOrRedoStep)
		{
			// Contact warmstarting is switched on for every run, whatever the settings say.
			simulationData.Simulation.getDynamicsSystem().setEnableContactWarmstarting(true);

			simulationData.Simulation.setUniformGravity(new agx.Vec3(settings.Gravity[0],
											   settings.Gravity[1],
											   settings.Gravity[2]));

			// The time step is the reciprocal of Frequency; 100 gives 0.01 s and 200 gives 0.005
			// s.
			simulationData.Simulation.setTimeStep(1.0 / settings.Frequency);

			simulationData.SimulationController.setRealTimeSync(false);

			simulationData.Simulation.getRenderManager().setScaleFactor((float)settings.ScaleFactor);

			// A fixed bin resolution of 3 for contact reduction is used for every run and is not
			// taken from settings.
			simulationData.Simulation.getSpace().setContactReductionBinResolution(3);

			simulationData.Simulation.setActionManagerTimeStamp(-1);

				if (!isUndoOrRedoStep)
				{
					// The value returned by setJournalFrequency is passed, together with the
					// simulation frequency, to SetStride on the wrapper. This is the only step
					// here that changes the wrapper, and it is skipped during undo or redo.
					var maxJournalFrequency = simulationData.SimulationController.setJournalFrequency(settings.JournalFrequency);
					settings.SetStride((double)maxJournalFrequency, settings.Frequency);
				}

			// Coloring mode 2 adds a contact measurement object, and mode 3 adds a body color
			// state plus its renderer. Any other value adds neither.
			if(settings.GranularColoringMode == 2)
            {
				simulationData.Simulation.add(new agxModel.ContactMeasurement());
            }
            if (settings.GranularColoringMode == 3)
            {
				var colorState = new agxSDK.RigidBodyColorState();
				simulationData.Simulation.add(colorState);

				var colorRenderer = new agxOSG.RigidBodyColorRenderer();
				simulationData.Simulation.add(colorRenderer);
			}

			// NumberOfIterations sets the resting iterations here and is reused for the parallel
			// PGS resting iterations in the granular block below.
			simulationData.Simulation.getSolver().setNumRestingIterations((ulong)settings.NumberOfIterations);
			// The GPU flag and device index are passed to the solver exactly as stored in the
			// settings.
			simulationData.Simulation.getSolver().setUseGpu(settings.UseGpuAcceleration, settings.GpuAccelerationDeviceIndex);

			// Both conditions must hold. Without a particle system, or without the granular
			// license, impact iterations, contact mode, parallel PGS and the granular solver flags
			// are not set here.
			if (dos.SimWrapper.Controller.HasParticleSystem() && LicenseControl.IsGranularEnabled)
			{
				simulationData.Simulation.getSolver().setNumImpactIterations((ulong)settings.NumberOfImpactIterations);

				// Writes the global contact mode chosen from the rolling and twisting flags;
				// SetGranularContactMode describes the mapping.
				SetGranularContactMode(settings);

				simulationData.Simulation.getSolver().setUseParallelPgs(settings.UseParallelPGS);
				simulationData.Simulation.getSolver().setNumPPGSRestingIterations((ulong)settings.NumberOfIterations);

				simulationData.Simulation.getSolver().setUse32bitGranularBodySolver(settings.UseFloatSolver);
				simulationData.Simulation.getSolver().setUseGranularWarmStarting(settings.UseGranularWarmStarting);

				// The complex impact stage is always switched on in this block. The impact speed
				// threshold is only overridden when the manual threshold is enabled and the
				// diameter is positive.
				simulationData.Simulation.getSolver().setEnableComplexImpactStage(true);
				if (settings.EnableManualImpactThreshold && settings.CharacteristicDiameter > 0)
				{
					// GranularUtils derives the threshold from the step length 1/Frequency, the
					// characteristic diameter and a fixed factor 0.1; at Frequency 100 the step
					// argument is 0.01.
					simulationData.Simulation.getSolver().setImpactSpeedThreshold(
						GranularUtils.CalculateImpactThreshold(1.0 / settings.Frequency, settings.CharacteristicDiameter, 0.1));
				}
			}
		}

		/// <summary>
		/// Returns at once when no design body mesh is mapped to a geometry. Otherwise it builds
		/// every rigid body inside a scope logger and reports the collected bad shapes once at the
		/// end.
		/// </summary>
		public static void SetupRigidBodies(SimulationData simulationData, MaterialManager materialManager,
						   DynamicsObjects dos, bool isUndoOrRedoStep)
		{
			if (dos.DesignBodyMeshesToGeoms.Count == 0)
				return;

			// Collects shapes that were not as expected during setup so the user gets one warning
			// after all bodies are done, not one per shape.
			var badShapes = new BadShapes();

			// ScopeLogger logs the body count for the block; disposing it at the end of the using
			// statement closes the logged scope.
			using (new ScopeLogger(dos.Document, "SetupRigidBodies with {0} bodies", dos.DesignBodyMeshesToGeoms.Count))
			{
				SetupRigidBodiesSerial(simulationData, materialManager, badShapes, dos, isUndoOrRedoStep);
			}

			// Warn the user if any of the shapes weren't what we expected.
			badShapes.WarnIfNeeded();
		}

		// Loads the rigid bodies. Creates geometry data, physical material data and so forth.
		public static void SetupRigidBodiesSerial(SimulationData simulationData, MaterialManager materialManager,
							  BadShapes badShapes, DynamicsObjects dos, bool isUndoOrRedoStep)
		{
			// The tracker's total is the number of design body meshes, which matches the per-mesh
			// counting inside CreateAgxRigidBody, not the number of rigid bodies.
			using (var progressTracker = SharedProgressTracker.Create(dos.Document, Properties.Resources.TesselationMessage,
																	  dos.DesignBodyMeshesToGeoms.Count))
			{
				foreach (var subOS in dos.RigidBodies)
				{
					// Empty rigid bodies return null and are skipped. Exceptions for mirrored or
					// bad transforms leave this loop and stop the remaining bodies from being
					// built.
					agx.RigidBody agxRB = CreateAgxRigidBody(simulationData, progressTracker, subOS, materialManager, badShapes, dos,
								isUndoOrRedoStep);
					// Registering under the document subject lets constraints, cables, observers,
					// plots and spreadsheet links find the agx body later through GetAgxBody.
					if (agxRB != null)
						simulationData.AddRigidBody(subOS.Subject, agxRB);
				}

				// An empty message clears the shared progress text after the last body.
				progressTracker.SetMessage(""); // Clear progress text.
			}
		}

		// Loads the cables. Creates geometry data, physical material data and so forth.
		public static void SetupCables(SimulationData simulationData, MaterialManager materialManager,
							 DynamicsObjects dos)
		{
			// Uses the same pattern as the rigid bodies: return when there are no cables,
			// otherwise create one agx cable per document cable and register the non-null results
			// by subject.
			if (dos.Cables.Count == 0)
				return;

			// The total is the cable count, but CreateAgxCable writes back the progress value it
			// started with, so the bar does not move forward per cable.
			using (var progressTracker = SharedProgressTracker.Create(dos.Document, Properties.Resources.TesselationMessage,
																	  dos.Cables.Count))
			{
				foreach (var cable in dos.Cables)
				{
					// Cable node attachments look up rigid bodies through GetAgxBody, so the rigid
					// bodies must already be registered when this runs.
					agxModel.Deformable1D agxCable = CreateAgxCable(simulationData, materialManager, progressTracker, cable);
					if (agxCable != null)
						simulationData.AddCable(cable.Subject, agxCable);
				}

				progressTracker.SetMessage(""); // Clear progress text.
			}
		}

		/// <summary>
		/// Maps a plot call string to the agx function name used for values relative to another
		/// observer. It searches substrings in a fixed order and the first match wins:
		/// "currentVelocity" gives getRelativeVelocity, a string containing "position" gives
		/// getRelativePosition, and a string matching nothing gives an empty name.
		/// </summary>
		private static string GetRelativeCallString(string callstring)
		{
			// Matching is case-sensitive. "angularVelocity" has a capital V and is caught here,
			// while any string containing lowercase "velocity" goes to the next branch.
			if (callstring.Contains("angularVelocity") || callstring.Contains("currentAngularVelocity"))
			{
				return "getRelativeAngularVelocity";
			}
			else if (callstring.Contains("velocity") || callstring.Contains("currentVelocity"))
			{
				return "getRelativeVelocity";
			}
			else if (callstring.Contains("angularAcceleration"))
			{
				return "getRelativeAngularAcceleration";
			}
			else if (callstring.Contains("acceleration"))
			{
				return "getRelativeAcceleration";
			}
			else if (callstring.Contains("position"))
			{
				return "getRelativePosition";
			}
			// The empty result for an unknown quantity is passed to setRelativeFunction without
			// any check in CreateCurve.
			return "";
		}

		/// <summary>
		/// Chooses how a value is expressed in another observer's frame: vector quantities use
		/// transformVectorToLocal and positions use transformPointToLocal. The vector list is
		/// tested first, so a string containing both "velocity" and "position" is treated as a
		/// vector.
		/// </summary>
		private static string GetFrameCallString(string callstring)
		{
			if ((callstring.Contains("currentAngularVelocity") || callstring.Contains("currentVelocity") ||
				callstring.Contains("angularAcceleration") || callstring.Contains("acceleration") ||
				callstring.Contains("force") || callstring.Contains("Force") ||
				callstring.Contains("torque") || callstring.Contains("Torque") ||
				callstring.Contains("gravity") ||
				callstring.Contains("translationalCompliance") || callstring.Contains("rotationalCompliance") ||
				callstring.Contains("translationalElasticity") || callstring.Contains("rotationalElasticity") ||
				callstring.Contains("rotation") || callstring.Contains("angularVelocity") || callstring.Contains("velocity")))
			{
				return "transformVectorToLocal";
			}
			// Only positions reach this point, because every vector name has already returned
			// above.
			if (callstring.Contains("position"))
			{
				return "transformPointToLocal";
			}
			// With no match, an empty function name is passed on to addTransformFunction.
			return "";
		}

		/// <summary>
		/// Builds "&lt;type&gt;.&lt;callstring&gt;" from the object's type string and asks the
		/// function tree whether that member gives a vector. CreateCurve uses the answer to decide
		/// whether a constraint series can take a frame transform.
		/// </summary>
		private static bool IsVector(SpaceClaim.Api.V251.ICustomObject cObj, string callstring)
		{
			string classString = CallTree.GetTypeStringFromCustomObject(cObj);
			return Extensibility.ModificationManager.FunctionTree.IsVector(classString + "." + callstring);
		}

		/// <summary>
		/// Returns the agx curve for a document plot curve, creating it and caching it in
		/// SimulationData under curve.Id. A cached curve is returned unless forceNew is set.
		/// Stored-data curves get named data series with no live source. Live curves resolve each
		/// axis to a source object. A null result means the curve is archived, an axis or its
		/// object is missing or deleted, or an axis object is of a kind that cannot be plotted.
		/// </summary>
		public static agxPlot.Curve CreateCurve(Wrappers.V1.IPlotCurve curve, SimulationData simulationData, bool forceNew)
		{
			// Cache lookup by Id. With forceNew true any cached curve is ignored, and the new one
			// replaces it through AddCurve at the end.
			agxPlot.Curve c = simulationData.GetCurve(curve.Id);
			if (c != null && !forceNew)
			{
				return c;
			}
			agxPlot.DataSeries xaxis;
			agxPlot.DataSeries yaxis;
			agxPlot.Curve retval;

			// The stored-data path builds empty series from the axis metadata alone. It does not
			// check whether the axis objects still exist or are deleted, because the deletion
			// checks come in the next branch.
			if (curve.UseStoredData == true && !forceNew)
			{
				xaxis = new agxPlot.DataSeries(curve.XAxis.Name);
				xaxis.setName(curve.XAxis.Name);
				xaxis.setUnit(curve.XAxis.Unit);
				xaxis.setLogarithmic(curve.XAxis.IsLogarithmic);
				// A time axis is marked INDEPENDENT in the series settings; the same marking is
				// repeated for every axis built in this method.
				if (curve.XAxis.IsTime)
				{
					xaxis.setSettings((ushort)agxPlot.DataSeries.DataSeriesSetting.INDEPENDENT);
				}

				yaxis = new agxPlot.DataSeries(curve.YAxis.Name);
				yaxis.setName(curve.YAxis.Name);
				yaxis.setUnit(curve.YAxis.Unit);
				yaxis.setLogarithmic(curve.YAxis.IsLogarithmic);
				if (curve.YAxis.IsTime)
				{
					yaxis.setSettings((ushort)agxPlot.DataSeries.DataSeriesSetting.INDEPENDENT);
				}

				// This curve has no callable source. It only carries the names, units and color.
				retval = new agxPlot.Curve(xaxis, yaxis, curve.Name);
				retval.setColor(SpaceClaimUtils.ToVec4f(curve.Color));
				simulationData.AddCurve(curve.Id, retval, curve);

				return retval;
			}
			else if (curve.XAxis == null || curve.YAxis == null ||
				 curve.Archived ||
				 curve.XAxis.Object == null || curve.YAxis.Object == null ||
				 curve.XAxis.Object.IsDeleted || curve.YAxis.Object.IsDeleted)
			{
				// Reached when either axis is missing, the curve is archived, or an axis object is
				// null or deleted. SetupPlot then leaves the curve out of its window.
				return null;
			}

			// A series already registered for this axis is reused, so curves that share an axis
			// share one series. Only a new series goes through the source lookup and gets the
			// name, unit and scale settings below.
			xaxis = simulationData.GetDataSeries(curve.XAxis);
			if (xaxis == null)
			{
				// All three lookups run, but the branches below test body first, then conveyor,
				// then observer frame. An object registered as a body wins even if another lookup
				// also finds it.
				var conveyor = simulationData.GetAgxConveyorBelt(curve.XAxis.Object);
				var body = simulationData.GetAgxBody(curve.XAxis.Object);
				var observerFrame = simulationData.GetAgxObserverFrame(curve.XAxis.Object);
				if (body != null)
				{
					// A body series evaluates the call string on the agx body. The optional
					// relative and frame functions turn the raw value into one relative to another
					// observer and expressed in that observer's frame.
					var seriesCallable = new agxPlot.CallableWithObserverFrameDataSeries(body, curve.XAxis.CallString, curve.XAxis.Name);
					// The relative function name comes from GetRelativeCallString, and the body
					// itself is passed as the object the value is measured for.
					if (curve.XAxis.RelativeObserver != null)
                    {
						seriesCallable.setRelativeFunction(GetRelativeCallString(curve.XAxis.CallString), simulationData.GetAgxObserverFrame(curve.XAxis.RelativeObserver.Subject), body);
                    }
					// The frame observer's agx counterpart is looked up by subject, so observers
					// must be set up before plots.
					if (curve.XAxis.FrameObserver != null)
                    {
						seriesCallable.addTransformFunction(GetFrameCallString(curve.XAxis.CallString), simulationData.GetAgxObserverFrame(curve.XAxis.FrameObserver.Subject));
					}
					xaxis = seriesCallable;
				}
				else if(conveyor != null)
                {
					// Conveyor series use a plain callable with no relative or frame options.
					xaxis = new agxPlot.CallableDataSeries(conveyor, curve.XAxis.CallString, curve.XAxis.Name);
				}
				else if (observerFrame != null)
				{
					// Observer frames accept the same relative and frame options as bodies, with
					// the frame itself as the measured object.
					var seriesCallable = new agxPlot.CallableWithObserverFrameDataSeries(observerFrame, curve.XAxis.CallString, curve.XAxis.Name);
					if (curve.XAxis.RelativeObserver != null)
					{
						seriesCallable.setRelativeFunction(GetRelativeCallString(curve.XAxis.CallString), simulationData.GetAgxObserverFrame(curve.XAxis.RelativeObserver.Subject), observerFrame);
					}
					if (curve.XAxis.FrameObserver != null)
					{
						seriesCallable.addTransformFunction(GetFrameCallString(curve.XAxis.CallString), simulationData.GetAgxObserverFrame(curve.XAxis.FrameObserver.Subject));
					}
					xaxis = seriesCallable;
				}
				else if (curve.XAxis.ContactForces)
				{
					// When either side of the contact is a particle system, a single series reads
					// granular contact forces for the body on the other side. The body is taken
					// from the first side, or from the second side when the first is not a body.
					if (simulationData.GetAgxParticleSystem(curve.XAxis.FirstContact) != null
						|| simulationData.GetAgxParticleSystem(curve.XAxis.SecondContact) != null)
					{
						var bodyForContact = simulationData.GetAgxBody(curve.XAxis.FirstContact);
						bodyForContact = bodyForContact == null ? simulationData.GetAgxBody(curve.XAxis.SecondContact) : bodyForContact;
						// The granular series gets a median statistic built with argument 6, so
						// plotted values go through that statistic rather than being raw per-step
						// readings.
						agxPlot.CallableWithObserverFrameDataSeries granularSeries = new agxPlot.
							CallableWithObserverFrameDataSeries(simulationData.GranularContactForces, curve.XAxis.CallString, bodyForContact, curve.XAxis.Name);
						((agxPlot.DataSeries)granularSeries).setStatistic(agxUtil.MedianStatistic.make_statistic(6));

						xaxis = granularSeries;
					}
					else
					{
						// Between two rigid bodies, separate series are built for the normal and
						// the tangential contact force between FirstContact and SecondContact.
						// Only the normal one gets the median statistic.
						agxPlot.CallableWithObserverFrameDataSeries retval1 = new agxPlot.
							CallableWithObserverFrameDataSeries(simulationData.ContactForces, curve.XAxis.CallString,
								simulationData.GetAgxBody(curve.XAxis.FirstContact),
								simulationData.GetAgxBody(curve.XAxis.SecondContact),
								agx.ContactForceReader.ContactType.NORMAL, curve.XAxis.Name);
						((agxPlot.DataSeries)retval1).setStatistic(agxUtil.MedianStatistic.make_statistic(6));
						if (curve.XAxis.RelativeObserver != null)
            			{
							retval1.setRelativeFunction(GetRelativeCallString(curve.XAxis.CallString), simulationData.GetAgxObserverFrame(curve.XAxis.RelativeObserver.Subject), observerFrame);
						}
						if (curve.XAxis.FrameObserver != null)
						{
							retval1.addTransformFunction(GetFrameCallString(curve.XAxis.CallString), simulationData.GetAgxObserverFrame(curve.XAxis.FrameObserver.Subject));
						}
						// The tangential series uses the same call string, bodies and options as
						// the normal one and differs only in contact type.
						agxPlot.CallableWithObserverFrameDataSeries retval2 = new agxPlot.
							CallableWithObserverFrameDataSeries(simulationData.ContactForces, curve.XAxis.CallString,
								simulationData.GetAgxBody(curve.XAxis.FirstContact),
								simulationData.GetAgxBody(curve.XAxis.SecondContact),
								agx.ContactForceReader.ContactType.TANGENTIAL, curve.XAxis.Name);
						if (curve.XAxis.RelativeObserver != null)
						{
							retval2.setRelativeFunction(GetRelativeCallString(curve.XAxis.CallString), simulationData.GetAgxObserverFrame(curve.XAxis.RelativeObserver.Subject), observerFrame);
						}
						if (curve.XAxis.FrameObserver != null)
						{
							retval2.addTransformFunction(GetFrameCallString(curve.XAxis.CallString), simulationData.GetAgxObserverFrame(curve.XAxis.FrameObserver.Subject));
						}
						// Both component series are added to the plot system. The axis itself
						// becomes a DataSeries built from the pair.
						simulationData.PlotSystem.addDataSeries(retval1);
						simulationData.PlotSystem.addDataSeries(retval2);
						xaxis = new agxPlot.
							DataSeries(retval1, retval2);

					}
				}
				else
				{
					// Objects that are none of the kinds above are tried as constraints. A vector
					// member gets a series that can take a frame transform, and a scalar member
					// gets a plain callable.
					var constraint = simulationData.GetAgxConstraint(curve.XAxis.Object);
					if (constraint != null)
					{
						// The vector test goes through the function tree with the object's type
						// and call string; see IsVector.
						if (IsVector(curve.XAxis.Object, curve.XAxis.CallString))
						{
							var seriesCallable = new agxPlot.CallableWithObserverFrameDataSeries(constraint, curve.XAxis.CallString, curve.XAxis.Name);
							if (curve.XAxis.FrameObserver != null)
                            {
								seriesCallable.addTransformFunction(GetFrameCallString(curve.XAxis.CallString), simulationData.GetAgxObserverFrame(curve.XAxis.FrameObserver.Subject));
							}
							xaxis = seriesCallable;
						}
                        else
						{
							xaxis = new agxPlot.CallableDataSeries(constraint, curve.XAxis.CallString, curve.XAxis.Name);
						}
					}
					else if (curve.XAxis.Object.Type == SpaceClaim.Api.V251.CustomWrapper<Wrappers.V1.SimulationWrapper>.Type)
					{
						// The simulation object maps to a series of simulation time.
						xaxis = new agxPlot.TimeDataSeries(simulationData.Simulation);
					}
					else
					{
						// Any other object kind cannot be plotted, so the whole curve is dropped
						// even though nothing has been cached for it.
						return null;
					}
				}
				// Name, unit and scale are applied only to a newly built series. A series reused
				// from GetDataSeries keeps its existing settings.
				xaxis.setName(curve.XAxis.Name);
				xaxis.setUnit(curve.XAxis.Unit);
				xaxis.setLogarithmic(curve.XAxis.IsLogarithmic);
				if (curve.XAxis.IsTime)
				{
					xaxis.setSettings((ushort)agxPlot.DataSeries.DataSeriesSetting.INDEPENDENT);
				}
			}
			// The y axis goes through the same resolution as the x axis. A failure here returns
			// null even after the x series has been built.
			yaxis = simulationData.GetDataSeries(curve.YAxis);
			if (yaxis == null)
			{
				var conveyor = simulationData.GetAgxConveyorBelt(curve.YAxis.Object);
				var body = simulationData.GetAgxBody(curve.YAxis.Object);
				var observerFrame = simulationData.GetAgxObserverFrame(curve.YAxis.Object);
				if (body != null)
				{
					var seriesCallable = new agxPlot.CallableWithObserverFrameDataSeries(body, curve.YAxis.CallString, curve.YAxis.Name);
					if (curve.YAxis.RelativeObserver != null)
					{
						seriesCallable.setRelativeFunction(GetRelativeCallString(curve.YAxis.CallString), simulationData.GetAgxObserverFrame(curve.YAxis.RelativeObserver.Subject), body);
					}
					if (curve.YAxis.FrameObserver != null)
					{
						seriesCallable.addTransformFunction(GetFrameCallString(curve.YAxis.CallString), simulationData.GetAgxObserverFrame(curve.YAxis.FrameObserver.Subject));
					}
					yaxis = seriesCallable;
				}
				else if (conveyor != null)
				{
					yaxis = new agxPlot.CallableDataSeries(conveyor, curve.YAxis.CallString, curve.YAxis.Name);
				}
				else if (observerFrame != null)
				{
					var seriesCallable = new agxPlot.CallableWithObserverFrameDataSeries(observerFrame, curve.YAxis.CallString, curve.YAxis.Name);
					if (curve.YAxis.RelativeObserver != null)
					{
						seriesCallable.setRelativeFunction(GetRelativeCallString(curve.YAxis.CallString), simulationData.GetAgxObserverFrame(curve.YAxis.RelativeObserver.Subject), observerFrame);
					}
					if (curve.YAxis.FrameObserver != null)
					{
						seriesCallable.addTransformFunction(GetFrameCallString(curve.YAxis.CallString), simulationData.GetAgxObserverFrame(curve.YAxis.FrameObserver.Subject));
					}
					yaxis = seriesCallable;
				}
				else if (curve.YAxis.ContactForces)
				{
					if (simulationData.GetAgxParticleSystem(curve.YAxis.FirstContact) != null
						|| simulationData.GetAgxParticleSystem(curve.YAxis.SecondContact) != null)
					{
						var bodyForContact = simulationData.GetAgxBody(curve.YAxis.FirstContact);
						bodyForContact = bodyForContact == null ? simulationData.GetAgxBody(curve.YAxis.SecondContact) : bodyForContact;
						agxPlot.CallableWithObserverFrameDataSeries granularSeries = new agxPlot.
							CallableWithObserverFrameDataSeries(simulationData.GranularContactForces, curve.YAxis.CallString, bodyForContact, curve.YAxis.Name);
						((agxPlot.DataSeries)granularSeries).setStatistic(agxUtil.MedianStatistic.make_statistic(6));

						yaxis = granularSeries;
					}
					else
					{
						agxPlot.CallableWithObserverFrameDataSeries retval1 = new agxPlot.
							CallableWithObserverFrameDataSeries(simulationData.ContactForces, curve.YAxis.CallString,
								simulationData.GetAgxBody(curve.YAxis.FirstContact),
								simulationData.GetAgxBody(curve.YAxis.SecondContact),
								agx.ContactForceReader.ContactType.NORMAL, curve.YAxis.Name);
						((agxPlot.DataSeries)retval1).setStatistic(agxUtil.MedianStatistic.make_statistic(6));
						if (curve.YAxis.RelativeObserver != null)
						{
							retval1.setRelativeFunction(GetRelativeCallString(curve.YAxis.CallString), simulationData.GetAgxObserverFrame(curve.YAxis.RelativeObserver.Subject), observerFrame);
						}
						if (curve.YAxis.FrameObserver != null)
						{
							retval1.addTransformFunction(GetFrameCallString(curve.YAxis.CallString), simulationData.GetAgxObserverFrame(curve.YAxis.FrameObserver.Subject));
						}
						agxPlot.CallableWithObserverFrameDataSeries retval2 = new agxPlot.
							CallableWithObserverFrameDataSeries(simulationData.ContactForces, curve.YAxis.CallString,
								simulationData.GetAgxBody(curve.YAxis.FirstContact),
								simulationData.GetAgxBody(curve.YAxis.SecondContact),
								agx.ContactForceReader.ContactType.TANGENTIAL, curve.YAxis.Name);
						if (curve.YAxis.RelativeObserver != null)
						{
							retval2.setRelativeFunction(GetRelativeCallString(curve.YAxis.CallString), simulationData.GetAgxObserverFrame(curve.YAxis.RelativeObserver.Subject), observerFrame);
						}
						if (curve.YAxis.FrameObserver != null)
						{
							retval2.addTransformFunction(GetFrameCallString(curve.YAxis.CallString), simulationData.GetAgxObserverFrame(curve.YAxis.FrameObserver.Subject));
						}
						simulationData.PlotSystem.addDataSeries(retval2);
						simulationData.PlotSystem.addDataSeries(retval1);
						yaxis = new agxPlot.
							DataSeries(retval1, retval2);

					}
				}
				else
				{
					var constraint = simulationData.GetAgxConstraint(curve.YAxis.Object);
					if (constraint != null)
					{
						if (IsVector(curve.YAxis.Object, curve.YAxis.CallString))
						{
							var seriesCallable = new agxPlot.CallableWithObserverFrameDataSeries(constraint, curve.YAxis.CallString, curve.YAxis.Name);

							if (curve.YAxis.FrameObserver != null)
							{
								seriesCallable.addTransformFunction(GetFrameCallString(curve.YAxis.CallString), simulationData.GetAgxObserverFrame(curve.YAxis.FrameObserver.Subject));
							}
							yaxis = seriesCallable;
						}
						else
						{
							yaxis = new agxPlot.CallableDataSeries(constraint, curve.YAxis.CallString, curve.YAxis.Name);
						}
					}
					else if (curve.YAxis.Object.Type == SpaceClaim.Api.V251.CustomWrapper<Wrappers.V1.SimulationWrapper>.Type)
					{
						yaxis = new agxPlot.TimeDataSeries(simulationData.Simulation);
					}
					else
					{
						return null;
					}
				}
				yaxis.setName(curve.YAxis.Name);
				yaxis.setUnit(curve.YAxis.Unit);
				yaxis.setLogarithmic(curve.YAxis.IsLogarithmic);
				if (curve.YAxis.IsTime)
				{
					yaxis.setSettings((ushort)agxPlot.DataSeries.DataSeriesSetting.INDEPENDENT);
				}
			}
			// With both axes resolved, the curve gets the document color and is cached by Id, so
			// later calls with forceNew false return this same instance.
			retval = new agxPlot.Curve(xaxis, yaxis, curve.Name);
			retval.setColor(SpaceClaimUtils.ToVec4f(curve.Color));
			simulationData.AddCurve(curve.Id, retval, curve);

			return retval;
		}

		/// <summary>
		/// Builds one plot window per document figure, fills it with the curves that can be
		/// created, and attaches a web plot to the plot system. Curves that return null are left
		/// out without a warning.
		/// </summary>
		public static void SetupPlot(SimulationController controller, SimulationData simulationData, DynamicsObjects dos)
		{

			var plot = dos.Plot;
			agxPlot.System plotSystem = simulationData.PlotSystem;

			// Plot sampling uses the journal frequency, not the simulation frequency; a journal
			// frequency of 20 samples every 0.05 s.
			plotSystem.setTimeStep(1.0 / dos.SimWrapper.JournalFrequency);
			foreach (var figure in plot.Figures)
			{
				// Windows are keyed by the figure's unique id, so an existing window for the same
				// figure is reused rather than duplicated.
				agxPlot.Window window = plotSystem.getOrCreateWindow(figure.UniqueId);
				window.setName(figure.Name);
				foreach (var curve in figure.Curves)
				{
					// forceNew is false, so curves already cached in SimulationData are reused
					// here instead of being rebuilt.
					agxPlot.Curve c = CreateCurve(curve, simulationData, false);

					if (c != null)
						window.add(c);
				}
			}

			// Each call adds a new WebPlot to the plot system and replaces the reference stored in
			// SimulationData. The constructor argument false is passed as given.
			var webPlot = new agxPlot.WebPlot(false);
			webPlot.getPort();
			plotSystem.add(webPlot);

			// The stored reference is the one the plot container reads after the port change
			// notification below.
			simulationData.WebPlot = webPlot;
			// The null-conditional call means that, without a plot container, nothing is told
			// about the new port.
			controller.PlotContainer?.ChangePorts();
		}

		/// <summary>
		/// Tessellates in parallel every geometry that is enabled in its hierarchy and that the
		/// mesh buffer reports as needing preloading. Prebuffer runs on shapes from the same
		/// MeshBuffer that CreateAgxGeometry reads later. Nothing runs when no geometry qualifies.
		/// </summary>
		public static void LoadMeshesInParallel(SimulationData simulationData, BadShapes badShapes, DynamicsObjects dos)
		{
			List<Wrappers.V1.GeometryWrapper> geoms = new List<Wrappers.V1.GeometryWrapper>();

			foreach (var geom in dos.Geometries)
			{
				// Both filters apply: disabled geometries and geometries the buffer already holds
				// are left out of the parallel pass.
				if (geom.GetHierarchicalEnable(dos) && simulationData.MeshBuffer.NeedsPreLoading(geom))
				{
					geoms.Add(geom);
				}
			}

			// Returning early also skips the logger scope, so a run with nothing to tessellate
			// leaves no log entry.
			if (geoms.Count == 0)
				return;

			ParallelOptions options = new ParallelOptions();
			// One worker per logical processor; ProcessorCount 8 allows up to eight tessellations
			// at a time.
			options.MaxDegreeOfParallelism = Environment.ProcessorCount;
			using (new ScopeLogger(dos.Document, "Tessellating {0} geometries (parallel over {1} threads)", geoms.Count, options.MaxDegreeOfParallelism))
			{
				using (var progressTracker = new Utils.Physics.ThreadSafeProgressTracker(Properties.Resources.TesselationMessage, geoms.Count, 0))
				{
					// The lambda runs on worker threads, so MeshBuffer.GetShape, Prebuffer, the
					// shared badShapes collector and the progress tracker are all reached from
					// several threads at once. The thread-safe tracker type is used here instead
					// of SharedProgressTracker.
					Parallel.ForEach(geoms, options, geom =>
					{
						simulationData.MeshBuffer.GetShape(geom, dos.SimWrapper).Prebuffer(badShapes, dos);
						progressTracker.Increment();
					});
					// Returning inside the using blocks still disposes the tracker and the scope
					// logger.
					return;
				}
			}
		}

		/// <summary>
		/// True when the rigid body that owns the geometry's component is registered as a template
		/// in RigidBodyToTemplate. False when no rigid body is found for the component.
		/// </summary>
		public static bool CheckIfRigidBodyIsTemplate(DynamicsObjects dos, Wrappers.V1.GeometryWrapper geom)
		{
			var rb = SpaceClaimUtils.GetRBFromComponent(geom.DesignBodyMesh.GetAncestor<SpaceClaim.Api.V251.IComponent>(), dos);
			return rb != null && dos.RigidBodyToTemplate.ContainsKey(rb);
		}

		/// <summary>
		/// Creates and registers each constraint, then schedules controller actions for all of them
		/// in a second pass. AddAllControllers looks constraints up through SimulationData, so it
		/// needs the registrations from the first pass.
		/// </summary>
		public static void SetupConstraints(SimulationData simulationData, DynamicsObjects dos,
							bool isUndoOrRedoStep)
		{
			foreach (var constraint in dos.Constraints)
			{
				// Returns null for deleted constraints, for attachments without an agx body, and
				// for constraints whose base and attachment are the same body; none of these are
				// registered.
				agx.Constraint agxConstraint = CreateAgxConstraint(simulationData, constraint, dos, isUndoOrRedoStep);
				if (agxConstraint != null)
					simulationData.AddConstraint(constraint.Subject, agxConstraint);
			}

			AddAllControllers(simulationData, dos.Constraints);
		}

		/// <summary>
		/// Creates and registers observers by subject. Deleted observer wrappers return null and
		/// are skipped.
		/// </summary>
		public static void SetupObservers(SimulationData simulationData, DynamicsObjects dos, bool isUndoOrRedoStep)
		{
			foreach (var observer in dos.Observers)
			{
				agx.ObserverFrame agxObserver = CreateAgxObserverFrame(simulationData, observer, dos, isUndoOrRedoStep);
				if (agxObserver != null)
				{
					simulationData.AddObserver(observer.Subject, agxObserver);
				}
			}
		}

		/// <summary>
		/// Validates the spreadsheet link (passing false as given) and creates agx callables only
		/// for variables that report complete and valid.
		/// </summary>
		public static void SetupExcelConnections(SimulationData simulationData, Wrappers.V1.ExcelWrapper excel)
		{
			excel.Validate(false);
			foreach (var variable in excel.Variables)
			{
				if (variable.IsCompleteAndValid())
				{
					CreateAgxExcelConnection(simulationData, variable);
				}
			}
		}

		/// <summary>
		/// Returns either the plugin folder or the user's configured Python environment, depending
		/// on the plugin's setting.
		/// </summary>
		private static string GetPythonHome()
		{
			if (SelsaToPlugin.UseDefaultPythonEnvironment)
			{
				return SelsaToPlugin.PluginPath;
			}
			else
			{
				return SelsaToPlugin.CustomPythonEnvironment;
			}
		}

		/// <summary>
		/// Joins with semicolons the plugin's lib folder, the Python home and any custom script
		/// paths. With plugin path P, the default environment and custom paths "a;b", the result is
		/// "P/lib;P;a;b". An empty custom setting adds nothing.
		/// </summary>
		private static string GetLibPaths()
		{
			List<string> pathsStrings = new List<string>();
			pathsStrings.Add(SelsaToPlugin.PluginPath + "/lib");
			pathsStrings.Add(GetPythonHome());
			if (SelsaToPlugin.PythonCustomScriptsPaths != "")
			{
				String[] paths = SelsaToPlugin.PythonCustomScriptsPaths.Split(';');
				pathsStrings.AddRange(paths);
			}
			return string.Join(";", pathsStrings);
		}

		/// <summary>
		/// Logs both paths and then gets the script manager through ScriptManager.instance with a
		/// fixed name. Every script method in this file gets its manager this way, so each passes
		/// the same paths.
		/// </summary>
		public static agxPython.ScriptManager GetScriptManager()
		{
			var libPath = GetLibPaths();
			var pythonHome = GetPythonHome();
			Logger.Info(null, "Python paths: " + libPath);
			Logger.Info(null, "Python home:  " + pythonHome);

			return agxPython.ScriptManager.instance("DraneMex", libPath, pythonHome, true);
		}

		/// <summary>
		/// Rebuilds all Python scripts from scratch. It clears each console (except during undo or
		/// redo), destroys and removes every existing agx script, empties the registry, and creates
		/// fresh scripts only when scripting is enabled. With scripting off, the simulation is left
		/// with no scripts.
		/// </summary>
		public static void SetupPythonScripts(SimulationController simulationController, SimulationData simulationData, ICollection<Wrappers.V1.PythonScriptWrapper> pythonScripts, bool isUndoOrRedoStep)
		{
			// Consoles keep their output during undo or redo, so a replayed step does not wipe
			// messages from the real run.
			if (!isUndoOrRedoStep)
			{
				foreach (Wrappers.V1.PythonScriptWrapper pythonWrapper in pythonScripts)
				{
					pythonWrapper.PythonScriptConsole.Clear();
				}
			}

			agxPython.ScriptManager scriptManager = GetScriptManager();

			// Clearing the manager comes first. Each existing script's main module is then
			// destroyed by uuid and the script is removed from the simulation.
			scriptManager.clearReactiveScripts();
			foreach (agxPython.ReactiveScript agxScript in simulationData.CustomObjectToPythonScript.Values)
			{
				scriptManager.destroyMainModule(agxScript.getUuid());
				simulationData.Simulation.remove(agxScript);
			}

			// After this, GetAgxPythonScript finds nothing, so CreateAgxPythonScript below has no
			// earlier script to remove.
			simulationData.ClearPythonScripts();

			// Each script is created, registered and run once inside CreateAgxPythonScript.
			// Scripts that are disabled or fail are not added to the registry.
			if(simulationController.IsScriptingEnabled)
            {
				foreach (Wrappers.V1.PythonScriptWrapper pythonWrapper in pythonScripts)
				{
					agxPython.ReactiveScript agxScript = CreateAgxPythonScript(simulationController, simulationData, pythonWrapper, isUndoOrRedoStep);
					if (agxScript != null)
						simulationData.AddPythonScript(pythonWrapper.Subject, agxScript);
				}
			}
		}

		/// <summary>
		/// Clears the manager's registrations and registers scripts again, mostly without
		/// rebuilding them. Read-only scripts in playback mode are the exception and are recreated.
		/// Other scripts must already be in SimulationData; missing or disabled ones are skipped.
		/// </summary>
		public static void ReloadPythonScripts(SimulationController simulationController, SimulationData simulationData, DynamicsObjects dos)
		{
			agxPython.ScriptManager scriptManager = GetScriptManager();
			// Nothing is registered again when scripting is disabled, so the manager is left empty
			// in that case.
			scriptManager.clearReactiveScripts();
			if (simulationController.IsScriptingEnabled)
			{
				foreach (Wrappers.V1.PythonScriptWrapper python in dos.PythonScripts)
				{
					if (python.IsValid())
					{
						// In playback mode a read-only script is compiled again through
						// CreateAgxPythonScript. The result is added to the registry and
						// registered here a second time, after the registration inside
						// CreateAgxPythonScript.
						if (python.ReadOnly && simulationController.PlaybackMode)
						{
							agxPython.ReactiveScript agxScript = CreateAgxPythonScript(simulationController, simulationData, python);
							if (agxScript != null)
							{

								simulationData.AddPythonScript(python.Subject, agxScript);
								scriptManager.registerReactiveScript(agxScript);
							}
						}
						else
						{
							// Reuses the agx script built by the earlier SetupPythonScripts;
							// nothing is compiled on this path.
							var agxScript = simulationData.GetAgxPythonScript(python.Subject);
							if (agxScript != null && python.Enable)
							{
								scriptManager.registerReactiveScript(agxScript);
								// Only read-only scripts are added back to the simulation on this
								// path. Other reused scripts are only registered with the manager
								// again.
								if (python.ReadOnly)
								{
									simulationData.Simulation.add(agxScript);
								}
							}

						}
					}
				}
			}
		}

		public static void SetupBodyDistributionsAndModels(SimulationData simulationData, DynamicsObjects dos)
		{
			foreach (var distribution in dos.BodyDistributions)
			{
				// Nothing to do here for the documents body distributions, we depend on that the correct body distributions were added when preloading the packages.
			}
		}

		/// <summary>
		/// Schedules timed actions for each constraint that has an agx counterpart; constraints
		/// without one are skipped.
		/// </summary>
		public static void AddAllControllers(SimulationData simulationData, ICollection<Wrappers.V1.ConstraintWrapper> constraints)
		{
			foreach (var constraint in constraints)
			{
				agx.Constraint agxConstraint = simulationData.GetConstraint(constraint);
				if (agxConstraint != null)
				{
					AddControllers(simulationData, constraint, agxConstraint);
				}
			}
		}

		/// <summary>
		/// Does the same for conveyor belts, looked up by document subject. Only belts registered
		/// during rigid body setup have a counterpart.
		/// </summary>
		public static void AddAllControllers(SimulationData simulationData, ICollection<Wrappers.V1.ConveyorBeltWrapper> conveyors)
		{
			foreach (var conveyor in conveyors)
			{
				var agxConveyor = simulationData.GetAgxConveyorBelt(conveyor.Subject);
				if (agxConveyor != null)
				{
					AddControllers(simulationData, conveyor, agxConveyor);
				}
			}
		}

		// Add controllers to an instance of SurfaceVelocityConveyorBelt (same as the controllers of a List<TimedOperation>)
		public static void AddControllers(SimulationData simulationData, Wrappers.V1.ConveyorBeltWrapper wrapper, agxModel.SurfaceVelocityConveyorBelt conveyorBelt)
		{
			// Only GENERAL_SPEED operations produce actions. Each one sets the belt's "speed"
			// property to the operation value at the operation time. The false argument to
			// GetOperations is passed as given.
			var operations = wrapper.GetOperations(false);
			foreach (Wrappers.V1.ConstraintWrapper.Operation operation in operations)
			{
				if (operation.Attribute == Wrappers.V1.ConveyorBeltWrapper.SequenceAttributes.GENERAL_SPEED)
				{
					simulationData.AddAction(new agxCallable.
						SurfaceVelocityConveyorBeltSetRealAction(conveyorBelt, "speed", operation.Value, operation.Time));
				}
			}
		}

		/// <summary>
		/// An emitter needs both the sequence editor flag and an agx emitter before its actions are
		/// scheduled.
		/// </summary>
		public static void AddAllControllers(SimulationData simulationData, List<Wrappers.V1.EmitterWrapper> emitters)
		{
			foreach (var emitter in emitters)
			{
				var agxEmitter = simulationData.GetEmitter(emitter);
				if (emitter.SequenceEditorEnabled && agxEmitter != null)
				{
					AddControllers(simulationData, emitter, agxEmitter);
				}
			}
		}

		/// <summary>
		/// Sensors are filtered on the sequence editor flag alone, and the agx sensor is looked up
		/// inline.
		/// </summary>
		public static void AddAllControllers(SimulationData simulationData, List<SensorWrapper> sensors)
		{
			foreach (var sensor in sensors)
			{
				if (sensor.SequenceEditorEnabled)
				{
					AddControllers(simulationData, sensor, simulationData.GetSensor(sensor));
				}
			}
		}

		/// <summary>
		/// Turns the wrapper's timed operations into agx control actions registered with
		/// SimulationData. Hinge and prismatic share the one-degree-of-freedom branch. Cylindrical
		/// uses the two-degree branch, where FIRST takes the linear attributes and SECOND the
		/// angular ones. Other constraint types produce no actions.
		/// </summary>
		public static void AddControllers(SimulationData simulationData, Wrappers.V1.ConstraintWrapper wrapper, agx.Constraint constraint)
		{
			var operations = wrapper.GetOperations(false);
			// GetOperations(false) is read once before the switch, so all branches use the same
			// list.
			switch (wrapper.CType)
			{
				case Wrappers.V1.ConstraintWrapper.ConstraintType.HINGE:
				case Wrappers.V1.ConstraintWrapper.ConstraintType.PRISMATIC:
					{
						// For hinge and prismatic the agx object is cast to Constraint1DOF, whose
						// motor, lock and range the actions below address.
						agx.Constraint1DOF casted = constraint as agx.Constraint1DOF;
						foreach (Wrappers.V1.ConstraintWrapper.Operation operation in operations)
						{
							if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.GENERAL_ENABLED)
							{
								// Enable actions target the whole constraint. A boolean operation
								// stores its value as a number, which BoolAttribute.Convert turns
								// into a bool.
								simulationData.AddAction(agxControl.Action.setEnableConstraint(operation.Time, constraint,
																  Wrappers.V1.ConstraintWrapper.BoolAttribute.Convert(operation.Value)));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.LOCK_ELASTICITY)
							{
								// The wrapper stores elasticity, but the action takes compliance,
								// so the value is converted first.
								simulationData.AddAction(agxControl.Action.setLockCompliance(
															   operation.Time, casted,
															   Wrappers.V1.ConstraintWrapper.ElasticityToCompliance(operation.Value)));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.LOCK_DAMPING)
							{
								// Damping is converted to agx spook damping using the elasticity
								// the wrapper reports at the same time. A damping change scheduled
								// after an elasticity change therefore uses the new elasticity.
								simulationData.AddAction(
									agxControl.Action.setLockDamping(operation.Time, casted,
														 agxUtil.agxUtilSWIG.convertDampingCoefficientToSpookDamping(
															 operation.Value, wrapper.GetLockElasticityAtTime(operation.Time))));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.LOCK_ENABLED)
							{
								simulationData.AddAction(agxControl.Action.enableLock(operation.Time, casted,
																  Wrappers.V1.ConstraintWrapper.BoolAttribute.Convert(operation.Value)));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.LOCK_FORCE)
							{
								// A force range operation holds the minimum in Value and the
								// maximum in SecondaryValue and schedules two actions at the same
								// time.
								simulationData.AddAction(agxControl.Action.setLockMinForceRange(operation.Time, casted, operation.Value));
								simulationData.AddAction(agxControl.Action.setLockMaxForceRange(operation.Time, casted, operation.SecondaryValue));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.LOCK_POSITION)
							{
								// With UseState, the lock takes whatever position the joint has
								// when the action fires, instead of a fixed value.
								if (operation.UseState)
								{
									simulationData.AddAction(agxControl.Action.setLockPositionToCurrent(operation.Time, casted));
								}
								else
								{
									simulationData.AddAction(agxControl.Action.setLockPosition(operation.Time, casted, operation.Value));
								}
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.MOTOR_ELASTICITY)
							{
								simulationData.AddAction(agxControl.Action.setMotorCompliance(
															   operation.Time, casted,
															   Wrappers.V1.ConstraintWrapper.
							ElasticityToCompliance(operation.Value)));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.MOTOR_DAMPING)
							{
								simulationData.AddAction(
									agxControl.Action.setMotorDamping(operation.Time, casted,
														  agxUtil.agxUtilSWIG.convertDampingCoefficientToSpookDamping(
															  operation.Value, wrapper.GetMotorElasticityAtTime(operation.Time))));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.MOTOR_ENABLED)
							{
								simulationData.AddAction(agxControl.Action.enableMotor(operation.Time, casted,
																   Wrappers.V1.ConstraintWrapper.
							BoolAttribute.Convert(operation.Value)));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.MOTOR_FORCE)
							{
								simulationData.AddAction(agxControl.Action.setMotorMinForceRange(operation.Time, casted, operation.Value));
								simulationData.AddAction(agxControl.Action.setMotorMaxForceRange(operation.Time, casted, operation.SecondaryValue));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.MOTOR_VELOCITY)
							{
								simulationData.AddAction(agxControl.Action.
									setMotorSpeed(operation.Time, casted, operation.Value));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.RANGE_ELASTICITY)
							{
								simulationData.AddAction(agxControl.Action.setRangeCompliance(
															   operation.Time, casted,
															   Wrappers.V1.ConstraintWrapper.ElasticityToCompliance(operation.Value)));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.RANGE_DAMPING)
							{
								simulationData.AddAction(
									agxControl.Action.setRangeDamping(operation.Time, casted,
														  agxUtil.agxUtilSWIG.convertDampingCoefficientToSpookDamping(
															  operation.Value, wrapper.GetRangeElasticityAtTime(operation.Time))));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.RANGE_ENABLED)
							{
								simulationData.AddAction(agxControl.Action.enableRange(operation.Time, casted,
																   Wrappers.V1.ConstraintWrapper.
							BoolAttribute.Convert(operation.Value)));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.RANGE_FORCE)
							{
								simulationData.AddAction(agxControl.Action.setRangeMinForceRange(operation.Time, casted, operation.Value));
								simulationData.AddAction(agxControl.Action.setRangeMaxForceRange(operation.Time, casted, operation.SecondaryValue));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.RANGE_RANGE)
							{
								simulationData.AddAction(agxControl.Action.setRangeMinRange(operation.Time, casted, operation.Value));
								simulationData.AddAction(agxControl.Action.setRangeMaxRange(operation.Time, casted, operation.SecondaryValue));
							}
						}
						break;
					}
				case Wrappers.V1.ConstraintWrapper.ConstraintType.CYLINDRICAL:
					{
						// The cylindrical joint is cast to Constraint2DOF. Every attribute comes
						// in a LINEAR and an ANGULAR form, sent to DOF FIRST and DOF SECOND.
						agx.Constraint2DOF casted = constraint as agx.Constraint2DOF;
						foreach (Wrappers.V1.ConstraintWrapper.Operation operation in operations)
						{
							if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.GENERAL_ENABLED)
							{
								simulationData.AddAction(agxControl.Action.setEnableConstraint(operation.Time, constraint,
																  Wrappers.V1.ConstraintWrapper.
								BoolAttribute.Convert(operation.Value)));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.LOCK_ELASTICITY_LINEAR)
							{
								// Linear lock compliance goes to DOF FIRST. The angular
								// counterpart below uses SECOND with the matching angular
								// elasticity getter for damping.
								simulationData.AddAction(agxControl.Action.setLockCompliance(
															   operation.Time, casted, agx.Constraint2DOF.DOF.FIRST,
															   Wrappers.V1.ConstraintWrapper.
							ElasticityToCompliance(operation.Value)));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.LOCK_DAMPING_LINEAR)
							{
								simulationData.AddAction(
									agxControl.Action.setLockDamping(operation.Time, casted, agx.Constraint2DOF.DOF.FIRST,
														 agxUtil.agxUtilSWIG.convertDampingCoefficientToSpookDamping(
															 operation.Value, wrapper.GetLinearLockElasticityAtTime(operation.Time))));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.LOCK_ELASTICITY_ANGULAR)
							{
								simulationData.AddAction(agxControl.Action.setLockCompliance(
															   operation.Time, casted, agx.Constraint2DOF.DOF.SECOND,
															   Wrappers.V1.ConstraintWrapper.
							ElasticityToCompliance(operation.Value)));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.LOCK_DAMPING_ANGULAR)
							{
								simulationData.AddAction(
									agxControl.Action.setLockDamping(operation.Time, casted, agx.Constraint2DOF.DOF.SECOND,
														 agxUtil.agxUtilSWIG.convertDampingCoefficientToSpookDamping(
															 operation.Value, wrapper.GetAngularLockElasticityAtTime(operation.Time))));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.LOCK_ENABLED_LINEAR)
							{
								simulationData.AddAction(agxControl.Action.enableLock(operation.Time, casted, agx.Constraint2DOF.DOF.FIRST,
																  Wrappers.V1.ConstraintWrapper.
							BoolAttribute.Convert(operation.Value)));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.LOCK_ENABLED_ANGULAR)
							{
								simulationData.AddAction(agxControl.Action.enableLock(
															   operation.Time, casted, agx.Constraint2DOF.DOF.SECOND,
															   Wrappers.V1.ConstraintWrapper.BoolAttribute.Convert(operation.Value)));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.LOCK_FORCE_LINEAR)
							{
								simulationData.AddAction(
									agxControl.Action.setLockMinForceRange(operation.Time, casted, agx.Constraint2DOF.DOF.FIRST, operation.Value));
								simulationData.AddAction(agxControl.Action.
									setLockMaxForceRange(operation.Time, casted,
														 agx.Constraint2DOF.DOF.FIRST, operation.SecondaryValue));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.LOCK_FORCE_ANGULAR)
							{
								simulationData.AddAction(
									agxControl.Action.setLockMinForceRange(operation.Time, casted, agx.Constraint2DOF.DOF.SECOND, operation.Value));
								simulationData.AddAction(agxControl.Action.
									setLockMaxForceRange(operation.Time, casted,
														 agx.Constraint2DOF.DOF.SECOND, operation.SecondaryValue));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.LOCK_POSITION_LINEAR)
							{
								// UseState works as in the one-degree case, for each degree of
								// freedom separately.
								if (operation.UseState)
								{
									simulationData.AddAction(agxControl.Action.setLockPositionToCurrent(
																   operation.Time, casted, agx.Constraint2DOF.DOF.FIRST));
								}
								else
								{
									simulationData.AddAction(agxControl.Action.
										setLockPosition(operation.Time, casted, agx.Constraint2DOF.
																		DOF.FIRST, operation.Value));
								}
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.LOCK_POSITION_ANGULAR)
							{
								if (operation.UseState)
								{
									simulationData.AddAction(agxControl.Action.setLockPositionToCurrent(
																   operation.Time, casted, agx.Constraint2DOF.DOF.SECOND));
								}
								else
								{
									simulationData.AddAction(agxControl.Action.
										setLockPosition(operation.Time, casted, agx.Constraint2DOF.
																		DOF.SECOND, operation.Value));
								}
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.MOTOR_ELASTICITY_LINEAR)
							{
								simulationData.AddAction(agxControl.Action.setMotorCompliance(
															   operation.Time, casted, agx.Constraint2DOF.DOF.FIRST,
															   Wrappers.V1.ConstraintWrapper.
							ElasticityToCompliance(operation.Value)));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.MOTOR_DAMPING_LINEAR)
							{
								simulationData.AddAction(
									agxControl.Action.setMotorDamping(operation.Time, casted, agx.Constraint2DOF.DOF.FIRST,
														  agxUtil.agxUtilSWIG.convertDampingCoefficientToSpookDamping(
															  operation.Value, wrapper.GetLinearMotorElasticityAtTime(operation.Time))));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.MOTOR_ELASTICITY_ANGULAR)
							{
								simulationData.AddAction(agxControl.Action.setMotorCompliance(
															   operation.Time, casted, agx.Constraint2DOF.DOF.SECOND,
															   Wrappers.V1.ConstraintWrapper.
							ElasticityToCompliance(operation.Value)));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.MOTOR_DAMPING_ANGULAR)
							{
								simulationData.AddAction(
									agxControl.Action.setMotorDamping(operation.Time, casted, agx.Constraint2DOF.DOF.SECOND,
														  agxUtil.agxUtilSWIG.convertDampingCoefficientToSpookDamping(
															  operation.Value, wrapper.GetAngularMotorElasticityAtTime(operation.Time))));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.MOTOR_ENABLED_LINEAR)
							{
								simulationData.AddAction(agxControl.Action.enableMotor(operation.Time, casted, agx.Constraint2DOF.DOF.FIRST,
																   Wrappers.V1.ConstraintWrapper.
							BoolAttribute.Convert(operation.Value)));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.MOTOR_ENABLED_ANGULAR)
							{
								simulationData.AddAction(agxControl.Action.enableMotor(
															   operation.Time, casted, agx.Constraint2DOF.DOF.SECOND,
															   Wrappers.V1.ConstraintWrapper.BoolAttribute.Convert(operation.Value)));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.MOTOR_FORCE_LINEAR)
							{
								simulationData.AddAction(
									agxControl.Action.setMotorMinForceRange(operation.Time, casted, agx.Constraint2DOF.DOF.FIRST, operation.Value));
								simulationData.AddAction(agxControl.Action.
									setMotorMaxForceRange(operation.Time, casted,
														  agx.Constraint2DOF.DOF.FIRST, operation.SecondaryValue));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.MOTOR_FORCE_ANGULAR)
							{
								simulationData.AddAction(
									agxControl.Action.setMotorMinForceRange(operation.Time, casted, agx.Constraint2DOF.DOF.SECOND, operation.Value));
								simulationData.AddAction(agxControl.Action.
									setMotorMaxForceRange(operation.Time, casted,
														  agx.Constraint2DOF.DOF.SECOND, operation.SecondaryValue));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.MOTOR_VELOCITY_LINEAR)
							{
								simulationData.AddAction(agxControl.Action.setMotorSpeed(
															   operation.Time, casted, agx.Constraint2DOF.DOF.FIRST, operation.Value));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.MOTOR_VELOCITY_ANGULAR)
							{
								simulationData.AddAction(agxControl.Action.setMotorSpeed(
															   operation.Time, casted, agx.Constraint2DOF.DOF.SECOND, operation.Value));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.RANGE_ELASTICITY_LINEAR)
							{
								simulationData.AddAction(agxControl.Action.setRangeCompliance(
															   operation.Time, casted, agx.Constraint2DOF.DOF.FIRST,
															   Wrappers.V1.ConstraintWrapper.
							ElasticityToCompliance(operation.Value)));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.RANGE_ELASTICITY_ANGULAR)
							{
								simulationData.AddAction(agxControl.Action.setRangeCompliance(
															   operation.Time, casted, agx.Constraint2DOF.DOF.SECOND,
															   Wrappers.V1.ConstraintWrapper.
							ElasticityToCompliance(operation.Value)));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.RANGE_DAMPING_LINEAR)
							{
								simulationData.AddAction(
									agxControl.Action.setRangeDamping(operation.Time, casted, agx.Constraint2DOF.DOF.FIRST,
														  agxUtil.agxUtilSWIG.convertDampingCoefficientToSpookDamping(
															  operation.Value, wrapper.GetLinearRangeElasticityAtTime(operation.Time))));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.RANGE_DAMPING_ANGULAR)
							{
								simulationData.AddAction(
									agxControl.Action.setRangeDamping(operation.Time, casted, agx.Constraint2DOF.DOF.SECOND,
														  agxUtil.agxUtilSWIG.convertDampingCoefficientToSpookDamping(
															  operation.Value, wrapper.GetAngularRangeElasticityAtTime(operation.Time))));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.RANGE_ENABLED_LINEAR)
							{
								simulationData.AddAction(agxControl.Action.enableRange(operation.Time, casted, agx.Constraint2DOF.DOF.FIRST,
																   Wrappers.V1.ConstraintWrapper.
							BoolAttribute.Convert(operation.Value)));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.RANGE_ENABLED_ANGULAR)
							{
								simulationData.AddAction(agxControl.Action.enableRange(
															   operation.Time, casted, agx.Constraint2DOF.DOF.SECOND,
															   Wrappers.V1.ConstraintWrapper.BoolAttribute.Convert(operation.Value)));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.RANGE_FORCE_LINEAR)
							{
								simulationData.AddAction(
									agxControl.Action.setRangeMinForceRange(operation.Time, casted, agx.Constraint2DOF.DOF.FIRST, operation.Value));
								simulationData.AddAction(agxControl.Action.
									setRangeMaxForceRange(operation.Time, casted,
														  agx.Constraint2DOF.DOF.FIRST, operation.SecondaryValue));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.RANGE_FORCE_ANGULAR)
							{
								simulationData.AddAction(
									agxControl.Action.setRangeMinForceRange(operation.Time, casted, agx.Constraint2DOF.DOF.SECOND, operation.Value));
								simulationData.AddAction(agxControl.Action.
									setRangeMaxForceRange(operation.Time, casted,
														  agx.Constraint2DOF.DOF.SECOND, operation.SecondaryValue));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.RANGE_RANGE_LINEAR)
							{
								simulationData.AddAction(
									agxControl.Action.setRangeMinRange(operation.Time, casted, agx.Constraint2DOF.DOF.FIRST, operation.Value));
								simulationData.AddAction(agxControl.Action.
									setRangeMaxRange(operation.Time, casted,
													 agx.Constraint2DOF.DOF.FIRST, operation.SecondaryValue));
							}
							else if (operation.Attribute == Wrappers.V1.ConstraintWrapper.SequenceAttributes.RANGE_RANGE_ANGULAR)
							{
								simulationData.AddAction(
									agxControl.Action.setRangeMinRange(operation.Time, casted, agx.Constraint2DOF.DOF.SECOND, operation.Value));
								simulationData.AddAction(agxControl.Action.
									setRangeMaxRange(operation.Time, casted,
													 agx.Constraint2DOF.DOF.SECOND, operation.SecondaryValue));
							}
						}
						break;
					}
			}
		}


		/// <summary>
		/// Schedules emitter enable toggles and mass flow rate changes at their operation times.
		/// Other attributes are ignored. Operations reuse the ConstraintWrapper.Operation type.
		/// </summary>
		public static void AddControllers(SimulationData simulationData,
						  Wrappers.V1.EmitterWrapper wrapper, agx.Emitter emitter)
		{
			var operations = wrapper.GetOperations();
			foreach (Wrappers.V1.ConstraintWrapper.Operation operation in operations)
			{
				// Enable values are numeric and are converted through the same BoolAttribute
				// helper as constraints.
				if (operation.Attribute == Wrappers.V1.EmitterWrapper.SequenceAttributes.GENERAL_ENABLED)
				{
					simulationData.AddAction(agxControl.Action.
						setEnableEmitter(operation.Time, emitter,
										 Wrappers.V1.ConstraintWrapper.BoolAttribute.Convert(operation.Value)));
				}
				else if (operation.Attribute == Wrappers.V1.EmitterWrapper.SequenceAttributes.RATE_MASSFLOW)
				{
					simulationData.AddAction(
						agxControl.Action.setEmitterQuantityFlowRate(operation.Time, emitter, operation.Value));
				}
			}
		}

		/// <summary>
		/// Sensors schedule enable toggles only. Every other attribute is ignored.
		/// </summary>
		public static void AddControllers(SimulationData simulationData, SensorWrapper wrapper,
						  agxControl.MeasurementSensor sensor)
		{
			var operations = wrapper.GetOperations();
			foreach (Wrappers.V1.ConstraintWrapper.Operation operation in operations)
			{
				if (operation.Attribute == SensorWrapper.SequenceAttributes.GENERAL_ENABLED)
				{
					simulationData.AddAction(agxControl.Action.
						setEnableEventSensor(operation.Time, sensor,
											 Wrappers.V1.ConstraintWrapper.BoolAttribute.Convert(operation.Value)));
				}
			}
		}

		/// <summary>
		/// Overload that works on the object's moniker string.
		/// </summary>
		private static string ExtractUuid(SpaceClaim.Api.V251.IDocObject docObject)
		{
			return ExtractUuid(docObject.Moniker.ToString());
		}

		/// <summary>
		/// Pulls the reference id out of a moniker string. When "refId=" is not found, or no
		/// "/&gt;" is found, it logs a warning and returns the whole moniker string.
		/// </summary>
		private static string ExtractUuid(string monikerString)
		{
			// LastIndexOf means only the last occurrence counts when a moniker contains several
			// references.
			var prefixPosition = monikerString.LastIndexOf("refId=");
			if (prefixPosition == -1)
			{
				Logger.Warning(null, "Unable to locate string 'refID=' in moniker string: {0}", monikerString);
				return monikerString; // Probably a drawing view or something equally weird.
			}
			// The start skips the six characters of "refId=" and one more character.
			prefixPosition += 7; // Buffer prefix.

			// The end index is two characters before the final "/>", so the two characters just
			// before it are excluded along with the terminator.
			var sufixPosition = monikerString.LastIndexOf("/>") - 2; // "/>" are two characters.
			if (sufixPosition < 0)
			{
				Logger.Warning(null, "Unable to locate string '/>' in moniker string: {0}", monikerString);
				return monikerString;
			}

			// The length is end minus start. If the end lies before the start, Substring throws
			// ArgumentOutOfRangeException.
			int length = sufixPosition - prefixPosition;
			return monikerString.Substring(prefixPosition, length);
		}

		/// <summary>
		/// Builds an identifier from the object's definition: the main part's display name joined
		/// to the moniker's reference id, passed through agx.Uuid.generateFromString and returned
		/// as a string. A missing document or main part contributes an empty string.
		/// </summary>
		public static string GetUuidFromMonikerAndRoot(SpaceClaim.Api.V251.IDocObject docObject)
		{
			var candidate = ExtractUuid(docObject.Moniker.ToString());
			return agx.Uuid.generateFromString((docObject.Document?.MainPart?.DisplayName ?? "") + candidate).ToString();
		}

		/// <summary>
		/// Builds one agx rigid body from a rigid body wrapper. Each sub rigid body adds its mapped
		/// body meshes as geometries placed relative to the body; then motion, mass and transform
		/// settings are applied. Returns null for an empty wrapper. Throws PhysicsUtilsException
		/// for mirrored or unconvertible placements.
		/// </summary>
		public static agx.RigidBody CreateAgxRigidBody(SimulationData simulationData, SharedProgressTracker progressTracker,
								   Wrappers.V1.RigidBodyWrapper rigidBody, MaterialManager materialManager,
								   BadShapes badShapes, DynamicsObjects dos, bool isUndoOrRedoStep)
		{
			if (rigidBody.IsEmpty())
				return null;

			// rbMatrix is the rigid body's document frame. It is reused for the sub-body offsets
			// below and passed to SetRigidBodySettings.
			var rbMatrix = rigidBody.GetRigidBodyTransform(dos);
			bool hasDisabledOrSensorGeometries = false;
			// Rigid body motion control, transform and mass are set only after all geometries have
			// been added.
			var agxRigidBody = new agx.RigidBody();

			// We have to store how you were defined, not where you happen to be.
			var candidate = GetUuidFromMonikerAndRoot(rigidBody.Subject);
			// The candidate is already a uuid string and is hashed again, so the body's id depends
			// only on the document name and the moniker, not on where the body sits.
			agxRigidBody.setUuid(agx.Uuid.generateFromString(candidate));

			// The raw moniker id is stored as a "uuid" property next to the generated agx uuid.
			agxRigidBody.getPropertyContainer().addPropertyString("uuid", ExtractUuid(rigidBody.Subject));

			// This is automatically toggled to true if you add a Body mesh.
			agxRigidBody.getMassProperties().setAutoGenerateMask(0u);


			// Progress is counted in a local copy and pushed to the shared tracker in batches.
			var subRigidBodies = rigidBody.SubRigidBodies();
			var originalProgressTrackerProgress = progressTracker.Progress;

			foreach (var subRigidBodyObject in subRigidBodies)
			{
				// Each entry's Master is wrapped to reach its component and that component's body
				// meshes.
				var subRigidBodyWrapper = SpaceClaim.Api.V251.CustomWrapper<Wrappers.V1.SubRigidBodyWrapper>.GetWrapper(subRigidBodyObject.Master);
				agx.AffineMatrix4x4 subRB = agx.AffineMatrix4x4.identity();
				try
				{
					bool mirrored;
					// The sub-body's placement relative to the rigid body is the inverse body
					// frame times the inverse InitialToCurrent times the component's composite
					// placement. With the body at identity and nothing moved since, the offset is
					// just the component placement.
					subRB = ConversionUtils.ConvertMatrix(
						rbMatrix.Inverse * rigidBody.InitialToCurrent.Inverse * ConversionUtils.GetCompositePlacementMatrix(subRigidBodyWrapper.Component), out mirrored);
					// The out flag from ConvertMatrix must be true; false is raised as a
					// mirrored-object exception naming the sub rigid body.
					if (!mirrored) throw Utils.Physics.PhysicsUtilsException.CreateIsMirrored(subRigidBodyWrapper);
				}
				catch (ArgumentException)
				{
					// An ArgumentException from the conversion becomes a bad-transformation
					// exception that names both the sub rigid body and the rigid body.
					throw Utils.Physics.PhysicsUtilsException.CreateIsBadTransformation(subRigidBodyWrapper, rigidBody);
				}

				// For template bodies, convex detection is requested only when the simulation
				// enables it for templates; the combined flag goes to CreateAgxGeometry.
				var usesTemplate = dos.RigidBodyToTemplate.ContainsKey(rigidBody);

				foreach (var bodyMesh in subRigidBodyWrapper.Component.BodyMeshes())
				{
					if (bodyMesh.IsDesignMesh)
					{
						// Any design mesh switches mass auto-generation fully on (mask 7), so agx
						// derives mass properties from the geometry. SetRigidBodySettings tests
						// for exactly 7.
						agxRigidBody.getMassProperties().setAutoGenerateMask(7u);
					}

					// Only meshes mapped to a geometry wrapper become agx geometries. Every mesh
					// still counts toward progress below.
					var key = new DesignBodyKey(bodyMesh);
					if (dos.DesignBodyMeshesToGeoms.ContainsKey(key))
					{
						var geomwrapper = dos.DesignBodyMeshesToGeoms[key];
						Wrappers.V1.ConveyorBeltWrapper attachedConveyor = null;
						agxModel.SurfaceVelocityConveyorBelt agxConveyorBelt = null;
						// addToSimulation is true, so the geometry is added to the simulation
						// directly. The out parameters report the belt when the mesh is an enabled
						// conveyor.
						agxCollide.Geometry agxGeometry = CreateAgxGeometry(simulationData, geomwrapper, materialManager, true,
																  usesTemplate && dos.SimWrapper.UseTemplateConvexDetection, badShapes, dos,
																  out attachedConveyor, out agxConveyorBelt);
						if (agxGeometry != null)
						{
							simulationData.AddGeometry(geomwrapper.Subject, agxGeometry);

							// Records whether any geometry is a sensor or disabled, and passes the
							// result to SetRigidBodySettings.
							hasDisabledOrSensorGeometries |=
							(agxGeometry.isSensor() || !agxGeometry.isEnabled());

							// All meshes of one component share the same sub-body offset.
							agxRigidBody.add(agxGeometry, subRB);
							// Registers the belt so the conveyor overload of AddAllControllers can
							// find it.
							if (attachedConveyor != null && agxConveyorBelt != null)
								simulationData.AddConveyorBelt(attachedConveyor.Subject, agxConveyorBelt);

							// Only enabled geometries are handed to emitters and sensors. Each one
							// gets this agx geometry, provided the emitter or sensor already
							// exists in SimulationData.
							if (dos.DesignBodyMeshesToGeoms[new DesignBodyKey(bodyMesh)].GetHierarchicalEnable(dos))
							{
								CoupleWithEmitter(simulationData, bodyMesh, dos.DesignBodyMeshesToGeoms[new DesignBodyKey(bodyMesh)], agxGeometry,
												 dos);
								CoupleWithSensor(simulationData, bodyMesh, dos.DesignBodyMeshesToGeoms[new DesignBodyKey(bodyMesh)], agxGeometry,
												dos);
							}
						}
					}

					// Counts every body mesh. With 120 meshes, progress is published at 50 and
					// 100, and the final 120 is written after the loop.
					++originalProgressTrackerProgress;

					// Only update after each 50 geometries (for performance reasons).
					if (originalProgressTrackerProgress % 50 == 0)
						progressTracker.Progress = originalProgressTrackerProgress;
				}
			}

			// Update the final time for good measure.
			progressTracker.Progress = originalProgressTrackerProgress;

			// The body is added to the simulation before its settings, so transform, mass and
			// inertia are applied to a body that is already part of it.
			simulationData.Simulation.add(agxRigidBody);

			Wrappers.V1.RigidBodyWrapper mirroredRigidBody;
			// Applies motion control, velocities, transform, mass and inertia. A mirrored
			// transform is reported through the out parameter and raised as an exception.
			SetRigidBodySettings(rigidBody, agxRigidBody, hasDisabledOrSensorGeometries, rbMatrix, isUndoOrRedoStep, dos, out mirroredRigidBody);
			if (mirroredRigidBody != null)
			{
				throw new Utils.Physics.PhysicsUtilsException(mirroredRigidBody, Properties.Resources.MirroredObjectMessage);
			}

			// A body that is disabled in its hierarchy or that belongs to a template still exists
			// in the simulation but is switched off. Only the template case adds anything beyond
			// the enable set in SetRigidBodySettings.
			if (!rigidBody.GetHierarchicalEnable(dos) || StructureUtils.RigidBodyIsInTemplate(rigidBody, dos))
			{
				agxRigidBody.setEnable(false);
			}

			return agxRigidBody;
		}

		/// <summary>
		/// Creates an agx deformable cable from the cable's segments. Each segment becomes a route
		/// node, optionally attached to a body. Material and per-direction bulk properties are then
		/// applied, and collisions between each node and its attached body are switched off.
		/// </summary>
		public static agxModel.Deformable1D CreateAgxCable(SimulationData simulationData, MaterialManager materialManager,
								   SharedProgressTracker progressTracker, Wrappers.V1.CableWrapper cable)
		{
			var cableSegments = cable.Segments;

			var originalProgressTrackerProgress = progressTracker.Progress;

			// Nodes are added to the route in segment order, so segment order decides node order
			// along the cable.
			var route = new agxModel.Deformable1DNodeRoute();
			foreach (var segment in cableSegments)
			{
				CreateAgxCableNode(simulationData, cable, route, segment);
			}

			// Update after we are done, in case the cable has no parts.
			progressTracker.Progress = originalProgressTrackerProgress;

			// Every node gets capsule geometry with the cable's radius.
			var agxCable = new agxModel.Deformable1D(route, new agxModel.Deformable1DCapsuleGeometryFactory(cable.Radius));
			agxCable.setMaterial(materialManager.GetOrCreateAgXMaterial(cable.Material));
			// Bulk properties are set only for the directions in EnabledCableDirections; other
			// directions are not set here.
			var bProperties = new agxModel.Deformable1DBulkProperties();

			// Each direction gets its break point, Poisson's ratio, yield point and Young's
			// modulus, converted to the matching agx direction enum.
			foreach (var breakDirection in Wrappers.V1.CableWrapper.EnabledCableDirections)
			{
				bProperties.setBreakPoint(cable.GetBreakPoint(breakDirection), breakDirection.ToAgXEnum());
				bProperties.setPoissonsRatio(cable.GetPoissonsRatio(breakDirection), breakDirection.ToAgXEnum());
				bProperties.setYieldPoint(cable.GetYieldPoint(breakDirection), breakDirection.ToAgXEnum());
				bProperties.setYoungsModulus(cable.GetYoungsModulus(breakDirection), breakDirection.ToAgXEnum());
			}
			agxCable.setBulkProperties(bProperties);
			simulationData.Simulation.add(agxCable);
			// Node iteration starts only after the cable is added to the simulation.
			var nodeIter = agxCable.getBeginIterator();

			// Disable collision between serial nodes on the cable. This needs to be done through grouping so that a grouped node can collide with other nodes.
			while (!nodeIter.isEnd())
			{
				var node = nodeIter.get();
				// Only the first attachment of each node is checked.
				var nodeAttach = node.getAttachment(0);
				if (nodeAttach != null)
				{
					var bodyA = node.getRigidBody();
					var bodyB = nodeAttach.getRigidBody();
					if (bodyB != null)
					{
						// The cable group name is shared by all nodes of this cable, and the body
						// group name includes the body index, so each body gets a distinct name.
						// Disabling the pair stops those nodes from touching the attached body
						// while both still collide with everything else.
						string grpA = "Cable: " + agxCable.getIndex();
						string grpB = bodyB.getName() + " Id: " + bodyB.getIndex();

						foreach (var geom in bodyA.getGeometries())
						{
							geom.addGroup(grpA);
						}
						foreach (var geom in bodyB.getGeometries())
						{
							geom.addGroup(grpB);
						}
						// Disabling the group pair in the space covers every geometry in both
						// groups at once.
						simulationData.Simulation.getSpace().setEnablePair(grpA, grpB, false);
					}
				}
				nodeIter.inc();
			}
			return agxCable;
		}


		/// <summary>
		/// Adds one node to the route for a segment and attaches it to a rigid body when the
		/// segment's attachment type calls for it. The node is also registered in SimulationData
		/// under the cable's subject and the segment index.
		/// </summary>
		private static void CreateAgxCableNode(SimulationData simulationData, Wrappers.V1.CableWrapper cable,
						  agxModel.Deformable1DNodeRoute route, Wrappers.V1.ICableSegment currentSegment)
		{
			Direction pivotDirection = currentSegment.Direction;
			Point freeEnd = currentSegment.StartPosition;

			// The node's rotation turns the Z axis onto the segment direction and is then combined
			// with a translation to the segment's start point.
			var rot = agx.AffineMatrix4x4.rotate(agx.Vec3.Z_AXIS(), ConversionUtils.ToAgxVector(pivotDirection));
			var translent = agx.AffineMatrix4x4.translate(ConversionUtils.ToVector(freeEnd));
			agxModel.Deformable1DNodeRef node = new agxModel.Deformable1DNodeRef(
				new agxModel.Deformable1DNode(rot * translent));
			// SegmentLength is passed with every node, so each route section uses the same length.
			route.add(node, cable.SegmentLength);

			agxModel.NodeAttachment agxAttachment = null;
			// rb is null when the segment is not tied to an agx body; attachments below are still
			// created with the null body.
			var rb = simulationData.GetAgxBody(currentSegment.RigidBody);
			var relPosition = ConversionUtils.ToVector(currentSegment.RigidBodyRelativePosition);

			// If we don't have a corresponding body for the last segment, attach at its end position.
			if (rb == null && currentSegment.IsLastSegment)
			{
				// The last segment without a body uses its end position as the attachment
				// position.
				relPosition = ConversionUtils.ToVector(currentSegment.EndPosition);
			}
			// Attachment types not listed leave agxAttachment null, and the node is added without
			// an attachment.
			switch (currentSegment.AttachmentType)
			{
				case Wrappers.V1.AttachmentType.BallJoint:
					agxAttachment = new agxModel.PointNodeAttachment(rb, relPosition);
					break;

				case Wrappers.V1.AttachmentType.Lock:
					agxAttachment = new agxModel.RigidNodeAttachment(rb, relPosition);
					break;

				case Wrappers.V1.AttachmentType.Hinge:
					agxAttachment = new agxModel.RotatingNodeAttachment(rb, relPosition);
					break;

				case Wrappers.V1.AttachmentType.Prismatic:
					agxAttachment = new agxModel.SlidingNodeAttachment(rb, relPosition);
					break;
			}

			if (agxAttachment != null)
				node.add(new agxModel.NodeAttachmentRef(agxAttachment));

			simulationData.AddCableNode(cable.Subject, node, currentSegment.Index);
		}

		/// <summary>
		/// True when the largest element-wise absolute difference between the row-major array and
		/// the agx matrix is below a tenth of the array's largest absolute element. With a largest
		/// element of 5.0, differences up to just under 0.5 pass. An all-zero array never passes,
		/// because no difference is below 0.
		/// </summary>
		private static bool MatrixClose(double[] matrixA, agx.SPDMatrix3x3 matrixB)
		{
			var biggestDiff = 0.0;
			var biggestVal = 0.0;
			for (uint i = 0; i < 3; ++i)
			{
				for (uint j = 0; j < 3; ++j)
				{
					var diff = Math.Abs(matrixA[i * 3 + j] - matrixB.at(i, j));
					if (diff > biggestDiff)
						biggestDiff = diff;
					if (Math.Abs(matrixA[i * 3 + j]) > biggestVal)
						biggestVal = Math.Abs(matrixA[i * 3 + j]);
				}
			}

			return biggestDiff < biggestVal / 10;
		}

		/// <summary>
		/// Copies the wrapper's state to the agx body: motion control, initial velocities, name,
		/// enable, transform, mass, center of mass and inertia. When the transform fails the
		/// mirrored check, the wrapper is returned through mirroredRigidBody and nothing after the
		/// transform is applied; otherwise the out parameter stays null.
		/// </summary>
		private static void SetRigidBodySettings(Wrappers.V1.RigidBodyWrapper wrapper, agx.RigidBody rigidBody,
							 bool hasDisabledOrSensorGeometries, Matrix rbMatrix, bool isUndoOrRedoStep, DynamicsObjects dos, out Wrappers.V1.RigidBodyWrapper mirroredRigidBody)
		{
			mirroredRigidBody = null;

			// A motion control value matching none of the three constants leaves the agx body's
			// current mode unchanged.
			if (wrapper.MotionControl == Wrappers.V1.RigidBodyWrapper.MOTIONCONTROL_DYNAMICS)
			{
				rigidBody.setMotionControl(agx.RigidBody.MotionControl.DYNAMICS);
			}
			else if (wrapper.MotionControl == Wrappers.V1.RigidBodyWrapper.MOTIONCONTROL_STATIC)
			{
				rigidBody.setMotionControl(agx.RigidBody.MotionControl.STATIC);
			}
			else if (wrapper.MotionControl == Wrappers.V1.RigidBodyWrapper.MOTIONCONTROL_KINEMATICS)
			{
				rigidBody.setMotionControl(agx.RigidBody.MotionControl.KINEMATICS);
			}

			var velocity = wrapper.InitialVelocityAxis;
			var initVelocity = new agx.Vec3(velocity[0], velocity[1], velocity[2]);
			var initAngVelocity = wrapper.InitialAngularVelocityAxis;
			var initAngV = new agx.Vec3(initAngVelocity[0], initAngVelocity[1], initAngVelocity[2]);

			// Initial linear and angular velocities are taken from the wrapper's axis arrays as
			// three world components.
			rigidBody.setVelocity(initVelocity);
			rigidBody.setAngularVelocity(initAngV);
			rigidBody.setName(wrapper.Name);
			rigidBody.setEnable(wrapper.GetHierarchicalEnable(dos));

			bool mirrored;
			// The transform is applied before the mirrored check. An early return leaves mass
			// properties as agx generated them.
			rigidBody.setTransform(ConversionUtils.ConvertMatrix(rbMatrix, out mirrored));
			if (!mirrored)
			{
				mirroredRigidBody = wrapper;
				return;
			}
			bool shouldWarn;
			// A warning flag from the wrapper's mass is reported on the document object, but setup
			// continues.
			var mass = wrapper.GetMass(out shouldWarn);
			if (shouldWarn)
			{
				SpaceClaimUtils.ReportDocObj(wrapper.Controller, wrapper.Subject, SpaceClaim.Api.V251.StatusMessageType.Warning, Properties.Resources.NotAbleToCalculateMass, wrapper.Name);
			}

			double[] matrix;
			// True when a computed tensor is available. False means the identity default was
			// returned and the agx inertia is kept.
			bool isntDefaultIdentity = wrapper.GetInertiaTensor(dos, out matrix);
			// When agx generates mass from geometry (mask 7) and the user has not entered a mass,
			// agx's value replaces the wrapper's.
			if (rigidBody.getMassProperties().getAutoGenerateMask() == 7u && !wrapper.HasUserDefinedMass)
			{
				// Update mass from agx body
				mass = rigidBody.getMassProperties().getMass();
			}

			// Only a positive mass is applied; zero or a negative value goes to the warning
			// branch.
			if (mass > 0)
			{
				rigidBody.getMassProperties().setMass(mass);
				// CenterOfMassOffset is in document axes. Rotating it by the inverse body rotation
				// gives body-local terms, which are added to agx's current center of mass
				// position.
				rigidBody.getCmFrame().setLocalTranslate(rigidBody.getCmFrame().getLocalTranslate() +
							 ConversionUtils.ConvertVector(rbMatrix.Rotation.Inverse * wrapper.CenterOfMassOffset));
				// The tensor is applied unrotated, in the mass frame GetInertiaTensor built it in.
				if (isntDefaultIdentity)
				{
					var matrixNoRotation = new agx.Matrix3x3(matrix[0], matrix[1], matrix[2],
															 matrix[3], matrix[4], matrix[5],
															 matrix[6], matrix[7], matrix[8]);
					rigidBody.getMassProperties().setInertiaTensor(new agx.SPDMatrix3x3(matrixNoRotation));
				}
			}
			else
			{
				// A body without mass is warned about and made kinematic, so forces never move it.
				SpaceClaimUtils.ReportDocObj(wrapper.Controller, wrapper.Subject, SpaceClaim.Api.V251.StatusMessageType.Warning, Properties.Resources.BodyHasNoMassMessage, wrapper.Name);
				rigidBody.setMotionControl(agx.RigidBody.MotionControl.KINEMATICS);
			}

			// StartTransform is recorded only on normal runs, so undo and redo keep the transform
			// from the first run.
			if (!isUndoOrRedoStep)
				wrapper.StartTransform = rbMatrix;
		}

		// NOTE: This function can't be thread safe because we can't guarantee that geometry.Subject.Master.Shape is thread safe.
		public static agxCollide.Geometry CreateAgxGeometry(SimulationData simulationData, Wrappers.V1.GeometryWrapper geometry,
									MaterialManager materialManager, bool addToSimulation,
									bool shouldUseConvexDetection, BadShapes badShapes, DynamicsObjects dos,
									out Wrappers.V1.ConveyorBeltWrapper conveyorBelt, out agxModel.SurfaceVelocityConveyorBelt agxConveyorBelt)
		{
			// Both out parameters start null, so every early return reports no conveyor.
			conveyorBelt = null;
			agxConveyorBelt = null;

			var mesh = geometry.DesignBodyMesh;
			// Skips missing meshes, and meshes that are both hidden and disabled. A visible but
			// disabled mesh still gets a geometry, with collisions switched off later.
			if (mesh == null || (!mesh.IsVisible(null) && !geometry.GetHierarchicalEnable(dos)))
			{
				// Don't add (may result in errors, e.g., surrogates can't be added.)
				return null;
			}

			// Two copies of the dirty flag are kept. geometryWasDirty can be forced true below,
			// while previousGeometryState keeps the original value for the surface modifier.
			bool geometryWasDirty = geometry.IsDirty;
			bool previousGeometryState = geometry.IsDirty;

			// The mesh buffer may already hold this shape from LoadMeshesInParallel. A null result
			// means no shape could be built and no geometry is returned.
			var shapeInfo = simulationData.MeshBuffer.GetShape(geometry, dos.SimWrapper);
			if (shapeInfo == null)
				return null;
			// A surface modifier, when present, changes the collision trimesh below.
			var surfaceModifier = dos.GetSurfaceModifiersFromDesignBodyMesh(shapeInfo.DesignBodyMesh);
			if (surfaceModifier != null)
			{
				// A dirty modifier, or a shape without an agx trimesh, clears HasAgxTrimesh and
				// forces the modified shape to be rebuilt.
				if (surfaceModifier.IsDirty || !shapeInfo.HasAgxTrimesh)
				{
					shapeInfo.HasAgxTrimesh = false;
					geometryWasDirty = true;
				}
			}

			agx.AffineMatrix4x4 shapeMatrix;
			// shapeMatrix places the shape inside its geometry. badShapes collects problems, and
			// convex detection is used when the caller asks for it.
			var agxGeometry = shapeInfo.GetShapeAndMatrix(out shapeMatrix, badShapes, dos, shouldUseConvexDetection);
			if (agxGeometry == null)
				return null;

			agxCollide.Geometry agxGeom = null;
			// A conveyor belt keeps its own surface velocity, so SetGeometrySettings is told not
			// to set one.
			var addToSimulationSet = true;
			//Check if the DBM is associated with a conveyor
			conveyorBelt = dos.GetConveyorBeltWrapperFromDesignBodyMesh(shapeInfo.DesignBodyMesh);
			var candidate = "";
			// A disabled conveyor is treated as an ordinary geometry.
			if (conveyorBelt != null && conveyorBelt.Enable)
			{
				//A conveyor only has one DBM so no ordinal needed
				var points = new agx.Vec3Vector();
				// Belt points are copied in order into an agx vector with its capacity set in
				// advance.
				points.Capacity = conveyorBelt.Points.Count;
				foreach (Point point in conveyorBelt.Points)
					points.Add(ConversionUtils.ToVector(point));

				agxConveyorBelt = new agxModel.SurfaceVelocityConveyorBelt(points);
				agxConveyorBelt.setSpeed(conveyorBelt.Speed);
				agxConveyorBelt.getPropertyContainer().addPropertyString("conveyor_name", conveyorBelt.Name);

				// The conveyor itself is the geometry that receives the shape.
				agxGeom = agxConveyorBelt;
				addToSimulationSet = false;
				// A conveyor takes its id from the conveyor's subject; an ordinary geometry takes
				// it from the geometry's subject.
				candidate = GetUuidFromMonikerAndRoot(conveyorBelt.Subject);
			}
			else
			{
				agxGeom = new agxCollide.Geometry();
				candidate = GetUuidFromMonikerAndRoot(geometry.Subject);
			}

			// Only create the modified shape if the source geometry problem was updated now. This is to prevent
			// updates after a simulation (Body geometry changes, then simulation - Surface modification shape will change at the app close.)
			if (surfaceModifier != null && surfaceModifier.Enable && geometryWasDirty)
			{
				// The modified trimesh is built from the current shape.
				// ReplaceTrimeshAndReturnShallowCopy swaps it into the shape info and returns a
				// copy; a null copy aborts the geometry.
				var modifiedTrimesh = GetModifiedShapeFromSurfaceModifier(simulationData, geometry, agxGeometry, dos, previousGeometryState);
				agxGeometry = shapeInfo.ReplaceTrimeshAndReturnShallowCopy(modifiedTrimesh);
				if (agxGeometry == null)
					return null;
			}

			// The shape is attached with its placement inside the geometry.
			agxGeom.add(agxGeometry, shapeMatrix);
			// The last argument is false for conveyors, so surface velocity is set only on
			// ordinary geometries.
			SetGeometrySettings(simulationData, geometry, agxGeom, materialManager, dos, addToSimulationSet);

			// The raw moniker id of the mesh is stored as a property, while the agx uuid comes
			// from the subject-based candidate.
			agxGeom.getPropertyContainer().addPropertyString("uuid", ExtractUuid(shapeInfo.DesignBodyMesh.DocObject));
			agxGeom.setUuid(agx.Uuid.generateFromString(candidate));
			// The rigid body path passes true; otherwise the caller has to add the geometry
			// itself.
			if (addToSimulation)
			{
				simulationData.Simulation.add(agxGeom);
			}

			// The shape gets an id generated from the geometry's uuid string, so shape and
			// geometry ids are derived from each other.
			var uuidCopy = agx.Uuid.generateFromString(agxGeom.getUuid().str());
			agxGeometry.setUuid(uuidCopy);

			return agxGeom;
		}

		/// <summary>
		/// Applies collision, sensor, surface velocity, material, name and collision groups from
		/// the wrapper. When the mesh is missing, the geometry is left unchanged.
		/// </summary>
		private static void SetGeometrySettings(SimulationData simulationData, Wrappers.V1.GeometryWrapper wrapper,
							agxCollide.Geometry geometry, MaterialManager materialManager, DynamicsObjects dos, bool adaptSurfaceVelocity)
		{
			var mesh = wrapper.DesignBodyMesh;
			if (mesh != null)
			{
				// Collisions are on only when the wrapper enables them and the geometry is enabled
				// in its hierarchy.
				geometry.setEnableCollisions(wrapper.CollisionEnabled && wrapper.GetHierarchicalEnable(dos));
				geometry.setSensor(wrapper.IsSensor);
				if (adaptSurfaceVelocity)
				{
					geometry.setSurfaceVelocity(new agx.Vec3f((float)wrapper.SurfaceVelocityX, (float)wrapper.SurfaceVelocityY, (float)wrapper.SurfaceVelocityZ));
				}

				var material = MaterialManager.GetMaterialFromDesignBodyMesh(mesh);
				var agxMaterial = materialManager.GetOrCreateAgXMaterial(material);
				// The material id is regenerated from the mesh and material on every call and set
				// on the agx material that GetOrCreateAgXMaterial returns.
				var uuidCopy = agx.Uuid.generateFromString(materialManager.GenerateIdentifier(mesh.DocObject, material));
				agxMaterial.setUuid(uuidCopy);
				geometry.setMaterial(agxMaterial);
				geometry.setName(mesh.Name);

				// Invalid groups are skipped. Group names must match those used in
				// SetupCollisionGroupManager for the pair rules to apply.
				foreach (var colGroup in wrapper.CollisionGroups)
				{
					if (colGroup.IsValid())
					{
						var group = SpaceClaim.Api.V251.CustomWrapper<Wrappers.V1.GroupWrapper>.GetWrapper(colGroup);
						geometry.addGroup(group.Name);  // agx does not mangle group names
					}
				}
			}
		}

		/// <summary>
		/// The attachment's local frame matrix is multiplied by the world transform of body 0,
		/// giving the base attachment frame in world coordinates as a document Matrix.
		/// </summary>
		public static Matrix GetConstraintBaseTransform(agx.Constraint constraint)
		{
			var worldBaseRotation = constraint.getBodyAt(0).getTransform();
			return ConversionUtils.ConvertMatrix(constraint.getAttachment(0).getFrame().getMatrix() * worldBaseRotation);
		}

		/// <summary>
		/// Same as the base version, for body 1. CreateAgxConstraint calls it only when an
		/// attachment exists.
		/// </summary>
		public static Matrix GetConstraintAttachmentTransform(agx.Constraint constraint)
		{
			var worldAttachRotation = constraint.getBodyAt(1).getTransform();
			return ConversionUtils.ConvertMatrix(constraint.getAttachment(1).getFrame().getMatrix() * worldAttachRotation);
		}

		/// <summary>
		/// Creates, registers and adds a reactive script, replacing any earlier one for the same
		/// subject. Returns null when the script is disabled or when its first update reports an
		/// error. Error text and line are stored on the wrapper except during undo or redo.
		/// </summary>
		public static agxPython.ReactiveScript CreateAgxPythonScript(SimulationController simulationController, SimulationData simulationData, Wrappers.V1.PythonScriptWrapper pythonScriptWrapper, bool isUndoOrRedoStep = false)
		{
			var scriptManager = GetScriptManager();

			//Check if we already have an agx script in simulationData, and remove it
			var agxPythonScript = simulationData.GetAgxPythonScript(pythonScriptWrapper.Subject);
			// An earlier script for this subject is removed from the simulation and unregistered
			// by uuid before the new one is made.
			if (agxPythonScript != null)
			{
				simulationData.Simulation.remove(agxPythonScript);
				scriptManager.unregisterReactiveScript(agxPythonScript.getUuid());
			}

			//If the script is disabled
			if (!pythonScriptWrapper.Enable)
			{
				// Returning here leaves the old script removed, so disabling a script takes it out
				// of the running simulation.
				return null;
			}

			// Set new agx python script
			agxPythonScript = new agxPython.ReactiveScript(pythonScriptWrapper.Name);
			// Source, priority and read-only flag are copied from the wrapper.
			agxPythonScript.setSource(pythonScriptWrapper.Script);
			agxPythonScript.setPriority(pythonScriptWrapper.Priority);
			agxPythonScript.setReadOnly(pythonScriptWrapper.ReadOnly);
			// Registration comes before the simulation add and the update below.
			scriptManager.registerReactiveScript(agxPythonScript);

			var scriptEditorForm = Extensibility.ModificationManager.PythonScriptEditorWindowTabHandler;
			var pythonScriptConsole = pythonScriptWrapper.PythonScriptConsole;
			// Script output goes to the wrapper's console.
			agxPythonScript.setScriptConsole(pythonScriptConsole);

			var pythonScriptEditorControl = scriptEditorForm.Form;
			// When an editor tab is open for this script, its console is linked to that editor,
			// and the old error line is cleared unless this is undo or redo.
			if (pythonScriptEditorControl != null && pythonScriptEditorControl.HasScript(pythonScriptWrapper.Subject))
			{
				var scriptEditor = pythonScriptEditorControl.GetScriptEditorForm(pythonScriptWrapper.Subject);
				if (!scriptEditor.IsDisposed)
				{
					if(!isUndoOrRedoStep)
                    {
						scriptEditor.ClearErrorLine();
                    }
					pythonScriptConsole.SetScriptEditorForm(scriptEditor);
				}
			}

			// The script is added to the simulation before the update, so that update can run it
			// and surface errors.
			simulationData.Simulation.add(agxPythonScript);
			// errorOccurred is checked right after this update.
			scriptManager.updateReactiveScripts(simulationData.SimulationController);

			if (agxPythonScript.errorOccurred())
			{
				// During undo or redo the stored error fields are left as they were.
				if (!isUndoOrRedoStep)
				{
					pythonScriptWrapper.ErrorMessage = agxPythonScript.getLastErrorMessage();
					pythonScriptWrapper.ErrorLine = agxPythonScript.getLastErrorLine();
				}

				// The error is always reported. The controller's error count rises only for
				// scripts that are not read-only, or when in playback mode.
				simulationController.ReportPythonScriptError(pythonScriptWrapper);

				if (!pythonScriptWrapper.ReadOnly || simulationController.PlaybackMode)
				{
					simulationController.RegisterPythonError();
				}
				// The error flag is reset, but the failed script stays registered and added to the
				// simulation even though null is returned.
				agxPythonScript.resetError();
				return null;
			}

			// On success the stored error fields are cleared, except during undo or redo.
			if (!isUndoOrRedoStep)
			{
				pythonScriptWrapper.ErrorMessage = "";
				pythonScriptWrapper.ErrorLine = 0;
			}

			// Only scripts that ran without error get the wrapper's runtime listener.
			agxPythonScript.setScriptRuntimeListener(pythonScriptWrapper.PythonScriptRuntimeListener);

			return agxPythonScript;
		}

		/// <summary>
		/// Creates an agx observer frame for an observer wrapper, configures it, gives it a
		/// definition-based uuid and adds it to the dynamics system. Deleted wrappers return null.
		/// </summary>
		public static agx.ObserverFrame CreateAgxObserverFrame(SimulationData simulationData,
								   Wrappers.V1.ObserverWrapper wrapper, DynamicsObjects dos, bool isUndoOrRedoStep)
		{
			if (wrapper.IsDeleted)
				return null;

			agx.ObserverFrame agxObserver = null;

			agxObserver = new agx.ObserverFrame();
			// Attaches the frame to its body or leaves it unattached, and sets enable, name and an
			// export uuid.
			SetObserverValues(wrapper, agxObserver, simulationData, dos);

			// We have to store how you were defined, not where you ended up.
			var candidate = GetUuidFromMonikerAndRoot(wrapper.Subject);
			// This replaces the uuid set inside SetObserverValues, so the final id comes from the
			// moniker and the document name.
			agxObserver.setUuid(agx.Uuid.generateFromString(candidate));

			// The frame is added to the dynamics system rather than through Simulation.add.
			simulationData.Simulation.getDynamicsSystem().add(agxObserver);

			return agxObserver;
		}

		/// <summary>
		/// Picks an agx callable class from the object type, the direction and the value type: a
		/// Set callable for FROM_DOCUMENT and a Get callable for TO_DOCUMENT, in bool or double
		/// form. Only callables reporting isValid are registered. Unsupported combinations create
		/// nothing.
		/// </summary>
		public static void CreateAgxExcelConnection(SimulationData simulationData, Wrappers.V1.IExcelVariable var)
		{
			// Rigid body variables bind to the agx body found by subject; a missing body is handed
			// to the callable as is.
			if (var.Object.Type == SpaceClaim.Api.V251.CustomWrapper<Wrappers.V1.RigidBodyWrapper>.Type)
			{
				if (var.Direction == Wrappers.V1.ExcelWrapper.Direction.FROM_DOCUMENT)
				{
					if (var.ValueType == Wrappers.V1.ExcelWrapper.ValueType.BOOLEAN)
					{
						// isValid on the callable decides whether this link is kept.
						var callable = new agxCallable.RigidBodyBoolSetCallable(var.CallString, simulationData.GetAgxBody(var.Object));
						if (callable.isValid())
						{
							simulationData.AddCallable(var, callable);
						}
						return;
					}
					else if (var.ValueType == Wrappers.V1.ExcelWrapper.ValueType.REAL)
					{
						var callable = new agxCallable.RigidBodyDoubleSetCallable(var.CallString, simulationData.GetAgxBody(var.Object));
						if (callable.isValid())
						{
							simulationData.AddCallable(var, callable);
						}
						return;
					}
				}
				else if (var.Direction == Wrappers.V1.ExcelWrapper.Direction.TO_DOCUMENT)
				{
					if (var.ValueType == Wrappers.V1.ExcelWrapper.ValueType.BOOLEAN)
					{
						var callable = new agxCallable.RigidBodyBoolGetCallable(var.CallString, simulationData.GetAgxBody(var.Object));
						if (callable.isValid())
						{
							simulationData.AddCallable(var, callable);
						}
						return;
					}
					else if (var.ValueType == Wrappers.V1.ExcelWrapper.ValueType.REAL)
					{
						var callable = new agxCallable.RigidBodyDoubleGetCallable(var.CallString, simulationData.GetAgxBody(var.Object));
						if (callable.isValid())
						{
							simulationData.AddCallable(var, callable);
						}
						return;
					}
				}
			}
			else if (var.Object.Type == SpaceClaim.Api.V251.CustomWrapper<Wrappers.V1.ConstraintWrapper>.Type)
			{
				if (var.Direction == Wrappers.V1.ExcelWrapper.Direction.FROM_DOCUMENT)
				{
					if (var.ValueType == Wrappers.V1.ExcelWrapper.ValueType.BOOLEAN)
					{
						// Constraint variables bind to the agx constraint looked up from the
						// variable's object.
						var callable = new agxCallable.ConstraintBoolSetCallable(var.CallString, simulationData.GetAgxConstraint(var.Object));
						// The cast picks the base class's isValid for the check.
						if (((agxCallable.BaseConstraintBoolSetCallable)callable).isValid())
						{
							simulationData.AddCallable(var, callable);
						}
						return;
					}
					else if (var.ValueType == Wrappers.V1.ExcelWrapper.ValueType.REAL)
					{
						var callable = new agxCallable.ConstraintDoubleSetCallable(var.CallString, simulationData.GetAgxConstraint(var.Object));
						if (((agxCallable.BaseConstraintDoubleSetCallable)callable).isValid())
						{
							simulationData.AddCallable(var, callable);
						}
						return;
					}
				}
				else if (var.Direction == Wrappers.V1.ExcelWrapper.Direction.TO_DOCUMENT)
				{
					if (var.ValueType == Wrappers.V1.ExcelWrapper.ValueType.BOOLEAN)
					{
						var callable = new agxCallable.ConstraintBoolGetCallable(var.CallString, simulationData.GetAgxConstraint(var.Object));
						if (((agxCallable.BaseConstraintBoolGetCallable)callable).isValid())
						{
							simulationData.AddCallable(var, callable);
						}
						return;
					}
					else if (var.ValueType == Wrappers.V1.ExcelWrapper.ValueType.REAL)
					{
						var callable = new agxCallable.ConstraintDoubleGetCallable(var.CallString, simulationData.GetAgxConstraint(var.Object));
						if (((agxCallable.BaseConstraintDoubleGetCallable)callable).isValid())
						{
							simulationData.AddCallable(var, callable);
						}
						return;
					}
				}
			}
			else if (var.Object.Type == SpaceClaim.Api.V251.CustomWrapper<Wrappers.V1.SimulationWrapper>.Type)
			{
				if (var.Direction == Wrappers.V1.ExcelWrapper.Direction.FROM_DOCUMENT)
				{
					if (var.ValueType == Wrappers.V1.ExcelWrapper.ValueType.BOOLEAN)
					{
						// Simulation variables bind to the simulation object itself, so no lookup
						// is involved.
						var callable = new agxCallable.SimulationBoolSetCallable(var.CallString, simulationData.Simulation);
						if (callable.isValid())
						{
							simulationData.AddCallable(var, callable);
						}
						return;
					}
					else if (var.ValueType == Wrappers.V1.ExcelWrapper.ValueType.REAL)
					{
						var callable = new agxCallable.SimulationDoubleSetCallable(var.CallString, simulationData.Simulation);
						if (callable.isValid())
						{
							simulationData.AddCallable(var, callable);
						}
						return;
					}
				}
				else if (var.Direction == Wrappers.V1.ExcelWrapper.Direction.TO_DOCUMENT)
				{
					if (var.ValueType == Wrappers.V1.ExcelWrapper.ValueType.BOOLEAN)
					{
						var callable = new agxCallable.SimulationBoolGetCallable(var.CallString, simulationData.Simulation);
						if (callable.isValid())
						{
							simulationData.AddCallable(var, callable);
						}
						return;
					}
					else if (var.ValueType == Wrappers.V1.ExcelWrapper.ValueType.REAL)
					{
						var callable = new agxCallable.SimulationDoubleGetCallable(var.CallString, simulationData.Simulation);
						if (callable.isValid())
						{
							simulationData.AddCallable(var, callable);
						}
						return;
					}
				}
			}
		}

		/// <summary>
		/// Builds one agx joint between the base rigid body and an optional attachment body. Frames
		/// are converted from document hook transforms into body-local frames. Returns null for
		/// deleted wrappers, missing agx bodies, or base and attachment being the same body.
		/// Mirrored transforms throw, except in the distance branch, which returns null.
		/// </summary>
		public static agx.Constraint CreateAgxConstraint(SimulationData simulationData, Wrappers.V1.ConstraintWrapper wrapper, DynamicsObjects dos,
							bool isUndoOrRedoStep)
		{
			if (wrapper.IsDeleted)
				return null;

			agx.Constraint agxJoint = null;
			// The base body is always resolved. The attachment is resolved only when there is one,
			// and a missing agx attachment body aborts with null.
			var rigidBody1 = wrapper.GetRigidBodyBase(dos);
			Wrappers.V1.RigidBodyWrapper rigidBody2 = null;
			if (wrapper.Attachment != null)
			{
				rigidBody2 = wrapper.GetRigidBodyAttachment(dos);
				if (simulationData.GetAgxBody(rigidBody2.Subject) == null)
					return null;
			}
			// When base and attachment are the same rigid body, no agx joint is made and only the
			// component placement is recorded in the else branch.
			if (wrapper.Attachment == null || rigidBody1.Subject != rigidBody2.Subject)
			{
				agx.RigidBody agxBody1 = simulationData.GetAgxBody(rigidBody1.Subject);

				if (agxBody1 == null)
					return null;

				bool mirrored;
				// Undo and redo use the original hook transforms, so a replayed step is rebuilt
				// from the positions first used.
				var baseTransformMatrix = ConversionUtils.ConvertMatrix(isUndoOrRedoStep
														   ? wrapper.BaseOriginalHookTransformation
														   : wrapper.BaseHookTransformation, out mirrored);
				if (!mirrored)
					throw new Utils.Physics.PhysicsUtilsException(wrapper, Properties.Resources.MirroredObjectMessage);

				// The world hook transform times the inverse body frame gives a body-local frame.
				// With the body translated to (1,0,0) and the hook at (1,0,2), the local frame
				// sits at (0,0,2).
				var baseWorldMatrix = baseTransformMatrix * ConversionUtils.ConvertMatrix(rigidBody1.GetRigidBodyTransform(dos).Inverse, out mirrored);
				if (!mirrored)
					throw new Utils.Physics.PhysicsUtilsException(rigidBody1, Properties.Resources.MirroredObjectMessage);
				// This base frame is kept for every joint type except distance, which replaces it
				// below.
				agx.Frame agxFrame = new agx.Frame(baseWorldMatrix);

				// The attachment hook transform is converted the same way; the mirrored flag is
				// checked after the frame below is built.
				var attachTransformMatrix = ConversionUtils.ConvertMatrix(isUndoOrRedoStep
															  ? wrapper.AttachOriginalHookTransformation
															  : wrapper.AttachHookTransformation, out mirrored);
				// Without an attachment, agxBody2 is null and the second frame stays in world
				// coordinates.
				var agxBody2 = (wrapper.Attachment == null) ? null : simulationData.GetAgxBody(rigidBody2.Subject);
				agx.Frame agxFrame2 = (agxBody2 == null)
						? new agx.Frame(attachTransformMatrix)
						: new agx.Frame(attachTransformMatrix *
										ConversionUtils.ConvertMatrix(rigidBody2.GetRigidBodyTransform(dos).Inverse, out mirrored));
				// The check tests the most recent conversion: the body-relative one when an
				// attachment body exists, otherwise the hook conversion itself.
				if (!mirrored)
					throw new Utils.Physics.PhysicsUtilsException(rigidBody2, Properties.Resources.MirroredObjectMessage);

				// The joint class follows the wrapper's type. A type not listed leaves agxJoint
				// null.
				if (wrapper.CType == Wrappers.V1.ConstraintWrapper.ConstraintType.HINGE)
				{
					agxJoint = new agx.Hinge(agxBody1, agxFrame, agxBody2, agxFrame2);
				}
				else if (wrapper.CType == Wrappers.V1.ConstraintWrapper.ConstraintType.CYLINDRICAL)
				{
					agxJoint = new agx.CylindricalJoint(agxBody1, agxFrame, agxBody2, agxFrame2);
				}
				else if (wrapper.CType == Wrappers.V1.ConstraintWrapper.ConstraintType.PRISMATIC)
				{
					agxJoint = new agx.Prismatic(agxBody1, agxFrame, agxBody2, agxFrame2);
				}
				else if (wrapper.CType == Wrappers.V1.ConstraintWrapper.ConstraintType.LOCK)
				{
					// Lock joints get linearization switched on.
					agxJoint = new agx.LockJoint(agxBody1, agxFrame, agxBody2, agxFrame2);
					(agxJoint as agx.LockJoint).setEnableLinearization(true);
				}
				else if (wrapper.CType == Wrappers.V1.ConstraintWrapper.ConstraintType.BALL)
				{
					agxJoint = new agx.BallJoint(agxBody1, agxFrame, agxBody2, agxFrame2);
				}
				else if (wrapper.CType == Wrappers.V1.ConstraintWrapper.ConstraintType.DISTANCE)
				{
					// The two frames are placed around the hook midpoint, half the resting length
					// each way. Base (0,0,0), attach (2,0,0) and resting length 1 give center
					// (1,0,0), direction (-1,0,0), and frames at (0.5,0,0) and (1.5,0,0).
					var center = (wrapper.BaseOriginalHookPoint.Vector + wrapper.AttachOriginalHookPoint.Vector) / 2;
					var direction = wrapper.BaseOriginalHookPoint.Vector - wrapper.AttachOriginalHookPoint.Vector;
					// Hook points closer than 1e-6 use the x axis as the direction.
					if (direction.Magnitude < 1E-6)
					{
						direction = Vector.Create(1, 0, 0);
					}
					else
					{
						direction /= direction.Magnitude;
					}
					// Each frame is placed half the resting length from the midpoint.
					var halfLength = wrapper.RestingLength / 2;
					var position = center + direction * halfLength;
					var otherposition = center - direction * halfLength;
					// In this branch a mirrored conversion returns null instead of throwing.
					var frame1 = agx.AffineMatrix4x4.translate(ConversionUtils.ConvertVector(position)) * ConversionUtils.ConvertMatrix(rigidBody1.GetRigidBodyTransform(dos).Inverse, out mirrored);
					if (!mirrored) return null;

					agxFrame = new agx.Frame(frame1);

					agx.AffineMatrix4x4 frame2;
					if (agxBody2 != null)
					{
						frame2 = agx.AffineMatrix4x4.translate(ConversionUtils.ConvertVector(otherposition)) * ConversionUtils.ConvertMatrix(rigidBody2.GetRigidBodyTransform(dos).Inverse, out mirrored);
						if (!mirrored) return null;
					}
					else
					{
						frame2 = agx.AffineMatrix4x4.translate(ConversionUtils.ConvertVector(otherposition));
					}
					agxFrame2 = new agx.Frame(frame2);
					// The joint is built with the resting-length frames, which set its rest
					// distance.
					agxJoint = new agx.DistanceJoint(agxBody1, agxFrame, agxBody2, agxFrame2);

					// Overwritting default attachment frames to keep original ones for the view
					frame1 = agx.AffineMatrix4x4.translate(ConversionUtils.ToVector(wrapper.BaseOriginalHookPoint)) * ConversionUtils.ConvertMatrix(rigidBody1.GetRigidBodyTransform(dos).Inverse, out mirrored);
					if (!mirrored) return null;

					agxFrame = new agx.Frame(frame1);
					// The attachment frames are then replaced with frames at the original hook
					// points, while the joint keeps the rest distance from its construction.
					agxJoint.getAttachment(0).setFrame(agxFrame);

					if (agxBody2 != null)
					{
						frame2 = agx.AffineMatrix4x4.translate(ConversionUtils.ToVector(wrapper.AttachOriginalHookPoint)) * ConversionUtils.ConvertMatrix(rigidBody2.GetRigidBodyTransform(dos).Inverse, out mirrored);
						if (!mirrored) return null;
					}
					else
					{
						frame2 = agx.AffineMatrix4x4.translate(ConversionUtils.ToVector(wrapper.AttachOriginalHookPoint));
					}
					agxFrame2 = new agx.Frame(frame2);
					agxJoint.getAttachment(1).setFrame(agxFrame2);
				}

				// This is where we disable groups toggled from SpaceClaim
				if (wrapper.GetHierarchicalEnable(dos) && agxBody2 != null && !wrapper.CollisionEnable)
				{
					// Group names combine the body name with its index, so every body gets its own
					// group.
					var grp1 = agxBody1.getName() + " Id:" + agxBody1.getIndex();
					var grp2 = agxBody2.getName() + " Id:" + agxBody2.getIndex();

					foreach (var geom in agxBody1.getGeometries())
					{
						geom.addGroup(grp1);
					}

					foreach (var geom in agxBody2.getGeometries())
					{
						geom.addGroup(grp2);
					}

					// Collisions between the two bodies are switched off only when the constraint
					// is enabled in its hierarchy, has an attachment body, and has CollisionEnable
					// off.
					simulationData.Simulation.getSpace().setEnablePair(grp1, grp2, false);
				}


				if (!isUndoOrRedoStep)
				{
					// The original transforms are read back from the built joint before settings
					// are applied, and only on normal runs.
					wrapper.OriginalTransform = GetConstraintBaseTransform(agxJoint);
					if (wrapper.Attachment != null)
						wrapper.OriginalTransformAttachment = GetConstraintAttachmentTransform(agxJoint);
				}

				// Settings are applied before the joint is added to the simulation.
				SetConstraintValues(wrapper, agxJoint, dos);

				simulationData.Simulation.add(agxJoint);

				// The raw moniker id is stored as a "uuid" property, while the agx uuid comes from
				// the document name and moniker.
				agxJoint.getPropertyContainer().addPropertyString("uuid",
								  ExtractUuid(wrapper.Subject));
				var candidate = GetUuidFromMonikerAndRoot(wrapper.Subject);
				agxJoint.setUuid(agx.Uuid.generateFromString(candidate));
			}
			else
			{
				// Same-body case, where no agx object is created.
				agxJoint = null;
				var comp = wrapper.Component;
				// Only the composite placement is recorded, and only when the component exists and
				// this is not undo or redo.
				if (comp != null && !isUndoOrRedoStep)
					wrapper.OriginalTransform = ConversionUtils.GetCompositePlacementMatrix(comp);
			}

			return agxJoint;
		}

		/// <summary>
		/// Attaches the observer to its attachment body by world transform; agxBody2 stays null
		/// when there is no attachment. Enable, name and an export uuid follow.
		/// </summary>
		private static void SetObserverValues(Wrappers.V1.ObserverWrapper observerWrapper,
											  agx.ObserverFrame agxObserver, SimulationData simulationData, DynamicsObjects dos)
		{
			agx.RigidBody agxBody2 = null;
			if (observerWrapper.Attachment != null)
			{
				Wrappers.V1.RigidBodyWrapper rigidBody2 = observerWrapper.GetRigidBodyAttachment(dos);
				agxBody2 = simulationData.GetAgxBody(rigidBody2.Subject);
			}

			bool mirrored;
			// The observer's world transformation is converted directly; no body-relative matrix
			// is computed here.
			var relativeMatrix = ConversionUtils.ConvertMatrix(observerWrapper.WorldTransformation, out mirrored);

			// The world transform is passed as is, and attachWithWorldTransform places the frame
			// relative to agxBody2.
			agxObserver.attachWithWorldTransform(agxBody2, relativeMatrix);

			agxObserver.setEnable(observerWrapper.Enabled);
			agxObserver.setName(observerWrapper.Name);
			// This uuid is replaced by CreateAgxObserverFrame right after the call.
			agxObserver.setUuid(agx.Uuid.generateFromString(observerWrapper.GetExportUUID()));
		}

		/// <summary>
		/// Copies names, enable, solve type, secondary constraint settings and default lock
		/// compliance and damping from the wrapper to the agx joint. Which secondary blocks run
		/// depends on the wrapper's Has flags, and which default lock directions are set depends on
		/// the joint type.
		/// </summary>
		private static void SetConstraintValues(Wrappers.V1.ConstraintWrapper constraintWrapper, agx.Constraint agxConstraint, DynamicsObjects dos)
		{
			agxConstraint.setName(constraintWrapper.Name);
			agxConstraint.setEnable(constraintWrapper.GetHierarchicalEnable(dos));
			// Force computation is switched on for every constraint.
			agxConstraint.setEnableComputeForces(true);

			// ITERATIVE maps to agx LINEARIZED. Any value other than the three listed throws.
			if (constraintWrapper.SolverType == Wrappers.V1.ConstraintWrapper.SolverTypes.DIRECT)
				agxConstraint.setSolveType(agx.Constraint.SolveType.DIRECT);
			else if (constraintWrapper.SolverType == Wrappers.V1.ConstraintWrapper.SolverTypes.DIRECT_AND_ITERATIVE)
				agxConstraint.setSolveType(agx.Constraint.SolveType.DIRECT_AND_ITERATIVE);
			else if (constraintWrapper.SolverType == Wrappers.V1.ConstraintWrapper.SolverTypes.ITERATIVE)
				agxConstraint.setSolveType(agx.Constraint.SolveType.LINEARIZED);
			else
				throw new Exception("Unknown solve type");

			// d1 and d2 come from as-casts; each block below uses the one that matches its Has
			// flag.
			agx.Constraint1DOF d1 = agxConstraint as agx.Constraint1DOF;
			agx.Constraint2DOF d2 = agxConstraint as agx.Constraint2DOF;
			// One-degree-of-freedom motor settings. Damping is converted with the spring constant
			// derived from the same compliance.
			if (constraintWrapper.HasMotor1D)
			{
				d1.getMotor1D().setEnable(constraintWrapper.MotorEnabled);
				d1.getMotor1D().setLockedAtZeroSpeed(constraintWrapper.MotorLockAtZeroSpeed);
				d1.getMotor1D().setSpeed(constraintWrapper.MotorSpeed);
				d1.getMotor1D().setForceRange(constraintWrapper.MotorMinForce, constraintWrapper.MotorMaxForce);
				d1.getMotor1D().setCompliance(constraintWrapper.MotorCompliance);
				d1.getMotor1D().setDamping(agxUtil.agxUtilSWIG.convertDampingCoefficientToSpookDamping(constraintWrapper.MotorDamping, agxUtil.agxUtilSWIG.convertComplianceToSpringConstant(constraintWrapper.MotorCompliance)));

			}

			if (constraintWrapper.HasLock1D)
			{
				d1.getLock1D().setEnable(constraintWrapper.LockEnabled);
				d1.getLock1D().setPosition(constraintWrapper.LockPosition);
				d1.getLock1D().setForceRange(constraintWrapper.LockMinForce, constraintWrapper.LockMaxForce);
				d1.getLock1D().setCompliance(constraintWrapper.LockCompliance);
				d1.getLock1D().setDamping(agxUtil.agxUtilSWIG.convertDampingCoefficientToSpookDamping(constraintWrapper.LockDamping, agxUtil.agxUtilSWIG.convertComplianceToSpringConstant(constraintWrapper.LockCompliance)));
			}

			if (constraintWrapper.HasFrictionController1D)
			{
				d1.getFrictionController().setEnable(constraintWrapper.FrictionControllerEnabled);
				d1.getFrictionController().setFrictionCoefficient(constraintWrapper.FrictionCoefficient);
				d1.getFrictionController().setEnableNonLinearDirectSolveUpdate(constraintWrapper.FrictionControllerEnableNonLinearDirectSolveUpdate);
				// The minimum static friction force comes from the wrapper's min and max pair as
				// one range.
				d1.getFrictionController().setMinimumStaticFrictionForceRange(new agx.RangeReal(constraintWrapper.FrictionControllerMinStaticForce, constraintWrapper.FrictionControllerMaxStaticForce));
			}

			if (constraintWrapper.HasRange1D)
			{
				d1.getRange1D().setEnable(constraintWrapper.RangeEnabled);
				d1.getRange1D().setRange(constraintWrapper.RangeMin, constraintWrapper.RangeMax);
				d1.getRange1D().setForceRange(constraintWrapper.RangeMinForce, constraintWrapper.RangeMaxForce);
				d1.getRange1D().setCompliance(constraintWrapper.RangeCompliance);
				d1.getRange1D().setDamping(agxUtil.agxUtilSWIG.convertDampingCoefficientToSpookDamping(constraintWrapper.RangeDamping, agxUtil.agxUtilSWIG.convertComplianceToSpringConstant(constraintWrapper.RangeCompliance)));
			}

			// Cylindrical blocks address DOF FIRST for linear and DOF SECOND for angular settings,
			// each mirroring the one-degree blocks.
			if (constraintWrapper.HasLinearMotor1D)
			{
				d2.getMotor1D(agx.Constraint2DOF.DOF.FIRST).setEnable(constraintWrapper.LinearMotorEnabled);
				d2.getMotor1D(agx.Constraint2DOF.DOF.FIRST).setLockedAtZeroSpeed(constraintWrapper.LinearMotorLockAtZeroSpeed);
				d2.getMotor1D(agx.Constraint2DOF.DOF.FIRST).setSpeed(constraintWrapper.LinearMotorSpeed);
				d2.getMotor1D(agx.Constraint2DOF.DOF.FIRST).setForceRange(constraintWrapper.LinearMotorMinForce, constraintWrapper.LinearMotorMaxForce);
				d2.getMotor1D(agx.Constraint2DOF.DOF.FIRST).setCompliance(constraintWrapper.LinearMotorCompliance);
				d2.getMotor1D(agx.Constraint2DOF.DOF.FIRST).setDamping(agxUtil.agxUtilSWIG.convertDampingCoefficientToSpookDamping(constraintWrapper.LinearMotorDamping, agxUtil.agxUtilSWIG.convertComplianceToSpringConstant(constraintWrapper.LinearMotorCompliance)));
			}

			if (constraintWrapper.HasLinearLock1D)
			{
				d2.getLock1D(agx.Constraint2DOF.DOF.FIRST).setEnable(constraintWrapper.LinearLockEnabled);
				d2.getLock1D(agx.Constraint2DOF.DOF.FIRST).setPosition(constraintWrapper.LinearLockPosition);
				d2.getLock1D(agx.Constraint2DOF.DOF.FIRST).setForceRange(constraintWrapper.LinearLockMinForce, constraintWrapper.LinearLockMaxForce);
				d2.getLock1D(agx.Constraint2DOF.DOF.FIRST).setCompliance(constraintWrapper.LinearLockCompliance);
				d2.getLock1D(agx.Constraint2DOF.DOF.FIRST).setDamping(agxUtil.agxUtilSWIG.convertDampingCoefficientToSpookDamping(constraintWrapper.LinearLockDamping, agxUtil.agxUtilSWIG.convertComplianceToSpringConstant(constraintWrapper.LinearLockCompliance)));
			}

			if (constraintWrapper.HasLinearFrictionController1D)
			{
				d2.getFrictionController(agx.Constraint2DOF.DOF.FIRST).setEnable(constraintWrapper.LinearFrictionControllerEnabled);
				d2.getFrictionController(agx.Constraint2DOF.DOF.FIRST).setFrictionCoefficient(constraintWrapper.LinearFrictionCoefficient);
				d2.getFrictionController(agx.Constraint2DOF.DOF.FIRST).setEnableNonLinearDirectSolveUpdate(constraintWrapper.LinearFrictionControllerEnableNonLinearDirectSolveUpdate);
				d2.getFrictionController(agx.Constraint2DOF.DOF.FIRST).setMinimumStaticFrictionForceRange(new agx.RangeReal(constraintWrapper.LinearFrictionControllerMinStaticForce, constraintWrapper.LinearFrictionControllerMaxStaticForce));
			}

			if (constraintWrapper.HasLinearRange1D)
			{
				d2.getRange1D(agx.Constraint2DOF.DOF.FIRST).setEnable(constraintWrapper.LinearRangeEnabled);
				d2.getRange1D(agx.Constraint2DOF.DOF.FIRST).setRange(constraintWrapper.LinearRangeMin, constraintWrapper.LinearRangeMax);
				d2.getRange1D(agx.Constraint2DOF.DOF.FIRST).setForceRange(constraintWrapper.LinearRangeMinForce, constraintWrapper.LinearRangeMaxForce);
				d2.getRange1D(agx.Constraint2DOF.DOF.FIRST).setCompliance(constraintWrapper.LinearRangeCompliance);
				d2.getRange1D(agx.Constraint2DOF.DOF.FIRST).setDamping(agxUtil.agxUtilSWIG.convertDampingCoefficientToSpookDamping(constraintWrapper.LinearRangeDamping, agxUtil.agxUtilSWIG.convertComplianceToSpringConstant(constraintWrapper.LinearRangeCompliance)));
			}

			if (constraintWrapper.HasAngularMotor1D)
			{
				d2.getMotor1D(agx.Constraint2DOF.DOF.SECOND).setEnable(constraintWrapper.AngularMotorEnabled);
				d2.getMotor1D(agx.Constraint2DOF.DOF.SECOND).setLockedAtZeroSpeed(constraintWrapper.AngularMotorLockAtZeroSpeed);
				d2.getMotor1D(agx.Constraint2DOF.DOF.SECOND).setSpeed(constraintWrapper.AngularMotorSpeed);
				d2.getMotor1D(agx.Constraint2DOF.DOF.SECOND).setForceRange(constraintWrapper.AngularMotorMinForce, constraintWrapper.AngularMotorMaxForce);
				d2.getMotor1D(agx.Constraint2DOF.DOF.SECOND).setCompliance(constraintWrapper.AngularMotorCompliance);
				d2.getMotor1D(agx.Constraint2DOF.DOF.SECOND).setDamping(agxUtil.agxUtilSWIG.convertDampingCoefficientToSpookDamping(constraintWrapper.AngularMotorDamping, agxUtil.agxUtilSWIG.convertComplianceToSpringConstant(constraintWrapper.AngularMotorCompliance)));
			}

			if (constraintWrapper.HasAngularLock1D)
			{
				d2.getLock1D(agx.Constraint2DOF.DOF.SECOND).setEnable(constraintWrapper.AngularLockEnabled);
				d2.getLock1D(agx.Constraint2DOF.DOF.SECOND).setPosition(constraintWrapper.AngularLockPosition);
				d2.getLock1D(agx.Constraint2DOF.DOF.SECOND).setForceRange(constraintWrapper.AngularLockMinForce, constraintWrapper.AngularLockMaxForce);
				d2.getLock1D(agx.Constraint2DOF.DOF.SECOND).setCompliance(constraintWrapper.AngularLockCompliance);
				d2.getLock1D(agx.Constraint2DOF.DOF.SECOND).setDamping(agxUtil.agxUtilSWIG.convertDampingCoefficientToSpookDamping(constraintWrapper.AngularLockDamping, agxUtil.agxUtilSWIG.convertComplianceToSpringConstant(constraintWrapper.AngularLockCompliance)));
			}

			if (constraintWrapper.HasAngularFrictionController1D)
			{
				d2.getFrictionController(agx.Constraint2DOF.DOF.SECOND).setEnable(constraintWrapper.AngularFrictionControllerEnabled);
				d2.getFrictionController(agx.Constraint2DOF.DOF.SECOND).setFrictionCoefficient(constraintWrapper.AngularFrictionCoefficient);
				d2.getFrictionController(agx.Constraint2DOF.DOF.SECOND).setEnableNonLinearDirectSolveUpdate(constraintWrapper.AngularFrictionControllerEnableNonLinearDirectSolveUpdate);
				d2.getFrictionController(agx.Constraint2DOF.DOF.SECOND).setMinimumStaticFrictionForceRange(new agx.RangeReal(constraintWrapper.AngularFrictionControllerMinStaticForce, constraintWrapper.AngularFrictionControllerMaxStaticForce));
			}

			if (constraintWrapper.HasAngularRange1D)
			{
				d2.getRange1D(agx.Constraint2DOF.DOF.SECOND).setEnable(constraintWrapper.AngularRangeEnabled);
				d2.getRange1D(agx.Constraint2DOF.DOF.SECOND).setRange(constraintWrapper.AngularRangeMin, constraintWrapper.AngularRangeMax);
				d2.getRange1D(agx.Constraint2DOF.DOF.SECOND).setForceRange(constraintWrapper.AngularRangeMinForce, constraintWrapper.AngularRangeMaxForce);
				d2.getRange1D(agx.Constraint2DOF.DOF.SECOND).setCompliance(constraintWrapper.AngularRangeCompliance);
				d2.getRange1D(agx.Constraint2DOF.DOF.SECOND).setDamping(agxUtil.agxUtilSWIG.convertDampingCoefficientToSpookDamping(constraintWrapper.AngularRangeDamping, agxUtil.agxUtilSWIG.convertComplianceToSpringConstant(constraintWrapper.AngularRangeCompliance)));
			}

			// Automatic damping is computed once and used for all six lock directions unless
			// replaced below.
			var autoDamping = Wrappers.V1.ConstraintWrapper.CalculateDamping(dos);
			var xLockDamp = autoDamping;
			var yLockDamp = autoDamping;
			var zLockDamp = autoDamping;
			var xRotDamp = autoDamping;
			var yRotDamp = autoDamping;
			var zRotDamp = autoDamping;

			// Manual damping, or any distance joint, switches to per-direction damping computed
			// from each direction's damping and compliance.
			if (!dos.SimWrapper.CalculateDampingAutomatically || constraintWrapper.CType == Wrappers.V1.ConstraintWrapper.ConstraintType.DISTANCE)
			{
				xLockDamp = agxUtil.agxUtilSWIG.convertDampingCoefficientToSpookDamping(constraintWrapper.LockDampingXTranslation, agxUtil.agxUtilSWIG.convertComplianceToSpringConstant(constraintWrapper.LockComplianceXTranslation));
				yLockDamp = agxUtil.agxUtilSWIG.convertDampingCoefficientToSpookDamping(constraintWrapper.LockDampingYTranslation, agxUtil.agxUtilSWIG.convertComplianceToSpringConstant(constraintWrapper.LockComplianceYTranslation));
				zLockDamp = agxUtil.agxUtilSWIG.convertDampingCoefficientToSpookDamping(constraintWrapper.LockDampingZTranslation, agxUtil.agxUtilSWIG.convertComplianceToSpringConstant(constraintWrapper.LockComplianceZTranslation));
				xRotDamp = agxUtil.agxUtilSWIG.convertDampingCoefficientToSpookDamping(constraintWrapper.LockDampingXRotation, agxUtil.agxUtilSWIG.convertComplianceToSpringConstant(constraintWrapper.LockComplianceXRotation));
				yRotDamp = agxUtil.agxUtilSWIG.convertDampingCoefficientToSpookDamping(constraintWrapper.LockDampingYRotation, agxUtil.agxUtilSWIG.convertComplianceToSpringConstant(constraintWrapper.LockComplianceYRotation));
				zRotDamp = agxUtil.agxUtilSWIG.convertDampingCoefficientToSpookDamping(constraintWrapper.LockDampingZRotation, agxUtil.agxUtilSWIG.convertComplianceToSpringConstant(constraintWrapper.LockComplianceZRotation));
			}

			// Set default constraint values
			if (constraintWrapper.CType == Wrappers.V1.ConstraintWrapper.ConstraintType.HINGE)
			{
				// The hinge sets three translation directions and two rotation directions; the
				// third rotation is not set here.
				agxConstraint.setCompliance(constraintWrapper.LockComplianceXTranslation, (uint)agx.Constraint.TranslationalIndex.X);
				agxConstraint.setCompliance(constraintWrapper.LockComplianceYTranslation, (uint)agx.Constraint.TranslationalIndex.Y);
				agxConstraint.setCompliance(constraintWrapper.LockComplianceZTranslation, (uint)agx.Constraint.TranslationalIndex.Z);
				agxConstraint.setCompliance(constraintWrapper.LockComplianceXRotation, (uint)agx.Constraint.RotationalIndex.ROTATION_1);
				agxConstraint.setCompliance(constraintWrapper.LockComplianceYRotation, (uint)agx.Constraint.RotationalIndex.ROTATION_2);

				agxConstraint.setDamping(xLockDamp, (uint)agx.Constraint.TranslationalIndex.X);
				agxConstraint.setDamping(yLockDamp, (uint)agx.Constraint.TranslationalIndex.Y);
				agxConstraint.setDamping(zLockDamp, (uint)agx.Constraint.TranslationalIndex.Z);
				agxConstraint.setDamping(xRotDamp, (uint)agx.Constraint.RotationalIndex.ROTATION_1);
				agxConstraint.setDamping(yRotDamp, (uint)agx.Constraint.RotationalIndex.ROTATION_2);

				// The hinge's winding number goes to attachment angle 0.
				agx.RotationalAngle.safeCast(d1.getAttachmentPair().getAngle(0)).setWindingNumber(constraintWrapper.WindingNumber);
			}
			else if (constraintWrapper.CType == Wrappers.V1.ConstraintWrapper.ConstraintType.PRISMATIC)
			{
				// The prismatic joint sets five directions, and each damping value uses the same
				// index as its matching compliance.
				agxConstraint.setCompliance(constraintWrapper.LockComplianceXTranslation, (uint)agx.Constraint.RotationalIndex.ROTATION_1);
				agxConstraint.setCompliance(constraintWrapper.LockComplianceYTranslation, (uint)agx.Constraint.RotationalIndex.ROTATION_2);
				agxConstraint.setCompliance(constraintWrapper.LockComplianceXRotation, (uint)agx.Constraint.TranslationalIndex.X);
				agxConstraint.setCompliance(constraintWrapper.LockComplianceYRotation, (uint)agx.Constraint.TranslationalIndex.Y);
				agxConstraint.setCompliance(constraintWrapper.LockComplianceZRotation, (uint)agx.Constraint.TranslationalIndex.Z);

				agxConstraint.setDamping(xLockDamp, (uint)agx.Constraint.RotationalIndex.ROTATION_1);
				agxConstraint.setDamping(yLockDamp, (uint)agx.Constraint.RotationalIndex.ROTATION_2);
				agxConstraint.setDamping(xRotDamp, (uint)agx.Constraint.TranslationalIndex.X);
				agxConstraint.setDamping(yRotDamp, (uint)agx.Constraint.TranslationalIndex.Y);
				agxConstraint.setDamping(zRotDamp, (uint)agx.Constraint.TranslationalIndex.Z);
			}
			else if (constraintWrapper.CType == Wrappers.V1.ConstraintWrapper.ConstraintType.CYLINDRICAL)
			{
				// The cylindrical joint uses the Constraint2DOF FreeDOF indices for its four
				// locked directions.
				agxConstraint.setCompliance(constraintWrapper.LockComplianceXTranslation, (uint)agx.Constraint2DOF.FreeDOF.TRANSLATIONAL_1);
				agxConstraint.setCompliance(constraintWrapper.LockComplianceYTranslation, (uint)agx.Constraint2DOF.FreeDOF.TRANSLATIONAL_2);
				agxConstraint.setCompliance(constraintWrapper.LockComplianceXRotation, (uint)agx.Constraint2DOF.FreeDOF.ROTATIONAL_1);
				agxConstraint.setCompliance(constraintWrapper.LockComplianceYRotation, (uint)agx.Constraint2DOF.FreeDOF.ROTATIONAL_2);

				agxConstraint.setDamping(xLockDamp, (uint)agx.Constraint2DOF.FreeDOF.TRANSLATIONAL_1);
				agxConstraint.setDamping(yLockDamp, (uint)agx.Constraint2DOF.FreeDOF.TRANSLATIONAL_2);
				agxConstraint.setDamping(xRotDamp, (uint)agx.Constraint2DOF.FreeDOF.ROTATIONAL_1);
				agxConstraint.setDamping(yRotDamp, (uint)agx.Constraint2DOF.FreeDOF.ROTATIONAL_2);

				// The cylindrical joint's winding number goes to attachment angle 1.
				agx.RotationalAngle.safeCast(d2.getAttachmentPair().getAngle(1)).setWindingNumber(constraintWrapper.WindingNumber);
			}
			else if (constraintWrapper.CType == Wrappers.V1.ConstraintWrapper.ConstraintType.LOCK)
			{
				agxConstraint.setCompliance(constraintWrapper.LockComplianceXTranslation, (uint)agx.Constraint.TranslationalIndex.X);
				agxConstraint.setCompliance(constraintWrapper.LockComplianceYTranslation, (uint)agx.Constraint.TranslationalIndex.Y);
				agxConstraint.setCompliance(constraintWrapper.LockComplianceZTranslation, (uint)agx.Constraint.TranslationalIndex.Z);
				agxConstraint.setCompliance(constraintWrapper.LockComplianceXRotation, (uint)agx.Constraint.RotationalIndex.ROTATION_1);
				agxConstraint.setCompliance(constraintWrapper.LockComplianceYRotation, (uint)agx.Constraint.RotationalIndex.ROTATION_2);
				agxConstraint.setCompliance(constraintWrapper.LockComplianceZRotation, (uint)agx.Constraint.RotationalIndex.ROTATION_3);

				agxConstraint.setDamping(xLockDamp, (uint)agx.Constraint.TranslationalIndex.X);
				agxConstraint.setDamping(yLockDamp, (uint)agx.Constraint.TranslationalIndex.Y);
				agxConstraint.setDamping(zLockDamp, (uint)agx.Constraint.TranslationalIndex.Z);
				agxConstraint.setDamping(xRotDamp, (uint)agx.Constraint.RotationalIndex.ROTATION_1);
				agxConstraint.setDamping(yRotDamp, (uint)agx.Constraint.RotationalIndex.ROTATION_2);
				agxConstraint.setDamping(zRotDamp, (uint)agx.Constraint.RotationalIndex.ROTATION_3);
			}
			else if (constraintWrapper.CType == Wrappers.V1.ConstraintWrapper.ConstraintType.BALL)
			{
				agxConstraint.setCompliance(constraintWrapper.LockComplianceXTranslation, (uint)agx.Constraint.TranslationalIndex.X);
				agxConstraint.setCompliance(constraintWrapper.LockComplianceYTranslation, (uint)agx.Constraint.TranslationalIndex.Y);
				agxConstraint.setCompliance(constraintWrapper.LockComplianceZTranslation, (uint)agx.Constraint.TranslationalIndex.Z);

				agxConstraint.setDamping(xLockDamp, (uint)agx.Constraint.TranslationalIndex.X);
				agxConstraint.setDamping(yLockDamp, (uint)agx.Constraint.TranslationalIndex.Y);
				agxConstraint.setDamping(zLockDamp, (uint)agx.Constraint.TranslationalIndex.Z);
			}
			else if (constraintWrapper.CType == Wrappers.V1.ConstraintWrapper.ConstraintType.DISTANCE)
			{
				// A distance joint gets one compliance at index 0 and its damping without an
				// index.
				agxConstraint.setCompliance(constraintWrapper.LockComplianceZTranslation, 0);
				agxConstraint.setDamping(zLockDamp);
			}
		}

		/// <summary>
		/// Sums mass over the component's design bodies that are closed, enabled in their hierarchy
		/// and marked for mass properties. The calculator's Mass value is used as a volume and
		/// multiplied by material density; 0.002 and density 7850 give 15.7. Bodies without
		/// calculated properties add 0.
		/// </summary>
		public static double GetMass(Wrappers.V1.SubRigidBodyWrapper subRigidBodyWrapper, SimulationController controller, DynamicsObjects dos)
		{
			double mass = 0.0;
			// Each mesh is wrapped in a DesignBodyKey so the geometry lookup and the calculator
			// work with the same key.
			foreach (var component in subRigidBodyWrapper.Component.BodyMeshes().Select(d => new DesignBodyKey(d)))
			{
				var body = component.DesignBodyMesh;
				// Open or non-design bodies never add to the sum.
				if (body != null && body.Master != null && body.IsDesignBody && body.IsClosed())
				{
					var geomWrapper = dos.GetGeometryFromDesignBodyMesh(component);
					// The geometry wrapper must exist, be enabled and be marked
					// UseInMassProperties.
					if (geomWrapper != null && geomWrapper.GetHierarchicalEnable(dos) && geomWrapper.UseInMassProperties)
					{
						var bodyProperties = controller.MassPropertiesManager.Calculator.GetOrCalculate(component);
						var volume = 0.0;
						if (bodyProperties != null)
						{
							volume = bodyProperties.Mass;
						}
						var materialDensity = MaterialManager.GetDensity(MaterialManager.GetMaterialFromDesignBodyMesh(body));
						// Density comes from the body's own material.
						mass += volume * materialDensity;
					}
				}
			}
			return mass;
		}

		/// <summary>
		/// Gathers the mass of a RigidBody from its SubRigidBodies.
		/// If no mass could be obtained the mass will be 1.0
		/// </summary>
		public static double GetMass(Wrappers.V1.RigidBodyWrapper rigidBodyWrapper, SimulationController controller, DynamicsObjects dos, out bool shouldWarn)
		{
			var subOS = rigidBodyWrapper.SubRigidBodies();
			// A valid rigid body without sub bodies gets a warning, but the calculation continues
			// and ends at the 1.0 fallback.
			if (subOS.Count == 0 && rigidBodyWrapper.IsValid())
			{
				SpaceClaimUtils.ReportDocObj(controller, rigidBodyWrapper.Subject, SpaceClaim.Api.V251.StatusMessageType.Warning, Properties.Resources.BodyHasNoSubRigidBodiesMessage, rigidBodyWrapper.Name);
			}

			double mass = 0.0;
			// A cache hit returns the weighted mass directly, without summing sub bodies.
			if (controller.MassPropertiesManager.Cache.Has(rigidBodyWrapper))
			{
				var mp = controller.MassPropertiesManager.Cache.GetWeightedAndInitialToCurrent(rigidBodyWrapper).Item1;
				if (mp == null)
				{
					// For some reason we didn't get any mass properties.
					shouldWarn = true;
					// Null cached properties give 1.0 with a warning.
					return 1.0;
				}
				shouldWarn = false;
				return mp.Mass;
			}

			// Sub bodies are wrapped through their Master objects.
			foreach (var subRBWrapper in subOS.Select(d => SpaceClaim.Api.V251.CustomWrapper<Wrappers.V1.SubRigidBodyWrapper>.GetWrapper(d.Master)))
			{
				// Check if any part of the rigid body is surfaces or xray
				if (subRBWrapper.Component.BodyMeshes().Where(bm => bm.IsDesignMesh).Count() > 0)
				{
					// Any design mesh in any sub body returns 1.0 with a warning before further
					// summing.
					shouldWarn = true;
					return 1.0;
				}
				// Disabled sub bodies add nothing to the total.
				if (subRBWrapper.GetHierarchicalEnable(dos))
					mass += GetMass(subRBWrapper, controller, dos);
			}
			// A total below 1e-12 counts as no mass; for example, all sub bodies disabled gives 0
			// and so 1.0 with a warning.
			if (mass < 1e-12)
			{
				shouldWarn = true;
				return 1.0;
			}
			shouldWarn = false;
			return mass;
		}

		/// <summary>
		/// Takes the current state of the rigidbody and returns a MatrixDouble defining it as a double[9]
		/// The matrix takes all the optionally odd rotation of an added component into account.
		/// It then transforms it to the defined local coordinate system.
		/// If something is wrong an identity array is returned instead and the result is false.
		/// </summary>
		/// <returns>double[9] representing the inertia matrix</returns>
		public static bool GetInertiaTensor(Wrappers.V1.RigidBodyWrapper rigidBodyWrapper, SimulationController controller, DynamicsObjects dos,
											out double[] matrix)
		{
			// Flattens the inertia tensor of the rigid body's combined mass properties into a
			// row-major double[9], expressed in a frame at the body transform shifted by
			// CenterOfMassOffset. The identity array and false are returned when properties are
			// missing or the frame cannot be built.
			var subOS = rigidBodyWrapper.SubRigidBodies();
			var mpTransf = rigidBodyWrapper.GetRigidBodyTransform(dos);
			// The mass frame is the center of mass offset applied as a translation, followed by
			// the rigid body transform.
			var massPropertiesWorldFrame = Matrix.CreateTranslation(rigidBodyWrapper.CenterOfMassOffset) * mpTransf;
			var massPropertiesOrigin = Point.Create(massPropertiesWorldFrame.Translation.X, massPropertiesWorldFrame.Translation.Y, massPropertiesWorldFrame.Translation.Z);
			// The frame's x and y directions are the transformed unit vectors. A degenerate
			// transform makes Frame.Create throw; the catch below logs a warning and the identity
			// path is taken.
			var massPropertiesXdir = (massPropertiesWorldFrame * Vector.Create(1, 0, 0)).Direction;
			var massPropertiesYdir = (massPropertiesWorldFrame * Vector.Create(0, 1, 0)).Direction;
			Frame? massPropertiesFrame = null;
			try
			{
				massPropertiesFrame = Frame.Create(massPropertiesOrigin, massPropertiesXdir, massPropertiesYdir);
			}
			catch (System.Exception)
			{
				Logger.Warning(controller, "Rigid body has a transformation matrix with a zero determinant. Rigid body {0}", rigidBodyWrapper.Name);
			}

			// Item1 holds the weighted mass properties, computed when they are not cached.
			var mp = controller.MassPropertiesManager.GetOrCalculateWeightedAndInitialToCurrent(rigidBodyWrapper, dos).Item1;
			if (mp != null && massPropertiesFrame != null)
			{
				if (rigidBodyWrapper.HasUserDefinedMass)
				{
					// Properties are scaled to the user's mass; computed 2 and user 5 give a
					// factor of 2.5, which scales the tensor too.
					mp = mp * (rigidBodyWrapper.GetMassIgnoreWarnings() / mp.Mass);
				}
				var inertiaTensor = mp.GetInertiaTensor(massPropertiesFrame.Value);
				var returnMatrix = new double[9];
				// Row-major copy: element (i,j) goes to index i*3+j, so (1,2) lands at 5.
				for (int i = 0; i < 3; ++i)
				{
					for (int j = 0; j < 3; ++j)
					{
						returnMatrix[i* 3 + j] = inertiaTensor[i, j];
					}
				}
				matrix = returnMatrix;
				return true;
			}
            else
			{
				// The default identity is returned with false, so SetRigidBodySettings keeps agx's
				// own inertia.
				matrix = new double[9] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
				return false;
			}
		}

		/// <summary>
		/// Emitters use the first particle system only. None are created when no system exists or
		/// the first one is disabled. Emitters with an invalid mesh or parent are skipped, and
		/// timed actions are scheduled afterwards.
		/// </summary>
		public static void SetupEmitters(SimulationData simulationData, MaterialManager materialManager, DynamicsObjects dos)
		{
			// The first system is wrapped again through TryGetWrapper, passing false as given.
			var masterPS = dos.ParticleSystems.Count > 0 ?
				Wrappers.V1.DynamicsCustomWrapper<Wrappers.V1.ParticleSystemWrapper>.TryGetWrapper(dos.ParticleSystems[0].Subject, false) : null;

			if (masterPS != null && masterPS.Enable)
			{
				foreach (var emitter in dos.DesignBodyMeshesToEmitters.Values)
				{
					if (emitter.DesignBodyMesh.IsValid() && emitter.DesignBodyMesh.Parent.IsValid())
					{
						CreateEmitter(simulationData, emitter, materialManager, masterPS, dos);
					}
				}

				// Actions are scheduled for every emitter wrapper; the overload skips those
				// without an agx emitter or sequence editor flag.
				AddAllControllers(simulationData, dos.DesignBodyMeshesToEmitters.Values.ToList());
			}
		}

		/// <summary>
		/// Creates one agx particle system per enabled document system and registers it by subject.
		/// A failed creation is warned about.
		/// </summary>
		public static void SetupParticleSystems(SimulationData simulationData, MaterialManager materialManager, DynamicsObjects cos)
		{
			foreach (var PS in cos.ParticleSystems)
			{
				if (PS.Enable)
				{
					var psystem = CreateParticleSystem(simulationData, PS, materialManager);
					if (psystem != null)
						simulationData.AddParticleSystem(PS.Subject, psystem);
					else
						Logger.WarnUser(PS.Subject.Document, "Particle System: " + PS.Name + " could not be added to the simulation in synchronization.");
					// A particle listener is added for every enabled system, even when creation
					// failed.
					CreateParticleListener(simulationData);
				}
			}
		}

		/// <summary>
		/// Adds a granular impact data writer for the first particle system, when it is enabled and
		/// uses the contact analyzer.
		/// </summary>
		public static void SetupGranularContactAnalyzer(SimulationData simulationData, MaterialManager materialManager, DynamicsObjects dos)
		{
			if (dos.ParticleSystems.Count > 0)
			{
				var masterPS = dos.ParticleSystems[0];
				if (masterPS.Enable && masterPS.UseGranularContactAnalyzer)
				{
					// The registered system is cast to GranularBodySystem; the threshold comes
					// from the wrapper.
					var dataWriter = new agx.GranularImpactDataWriter(simulationData.GetParticleSystem(masterPS) as agx.GranularBodySystem, masterPS.ContactEnergyThreshold);
					simulationData.Simulation.add(dataWriter);
				}
			}
		}

		/// <summary>
		/// Creates every sensor whose mesh and parent are valid, links it to its geometry when that
		/// geometry is enabled, then applies settings and timed actions to all sensor wrappers.
		/// </summary>
		public static void SetupSensors(SimulationData simulationData, MaterialManager materialManager, DynamicsObjects dos, bool useAbsolutePath)
		{
			foreach (var sensor in dos.DesignBodyMeshesToSensors.Values)
			{
				if (sensor.DesignBodyMesh.IsValid() && sensor.DesignBodyMesh.Parent.IsValid())
				{
					var eventSensor = CreateEventSensor(simulationData, sensor, materialManager);
					if (eventSensor != null)
					{
						DesignBodyMesh dBody = sensor.DesignBodyMesh;
						// The geometry is linked only when its mapping is enabled in the
						// hierarchy; the dictionary indexer requires the mapping to exist.
						if (dos.DesignBodyMeshesToGeoms[new DesignBodyKey(dBody)].GetHierarchicalEnable(dos))
						{
							Wrappers.V1.GeometryWrapper geomwrapper = dos.GetGeometryFromDesignBodyMesh(new DesignBodyKey(dBody));
							agxCollide.Geometry g = simulationData.GetAgxGeometry(geomwrapper.Subject);
							eventSensor.setGeometry(g);
						}
					}
					else
						Logger.WarnUser(sensor.Subject.Document, "Sensor: " + sensor.Name + " could not be added to the simulation in synchronization.");
				}
			}

			// Settings run after every sensor exists, so teleport targets created later in the
			// loop can be found.
			SetSensorSettings(simulationData, dos.DesignBodyMeshesToSensors.Values.ToList(), materialManager, dos, useAbsolutePath);
			AddAllControllers(simulationData, dos.DesignBodyMeshesToSensors.Values.ToList());
		}

		/// <summary>
		/// Applies per-sensor settings using each wrapper's registered agx sensor.
		/// </summary>
		public static void SetSensorSettings(SimulationData simulationData, List<SensorWrapper> sensors, MaterialManager materialManager, DynamicsObjects dos, bool useAbsolutePath)
		{
			foreach (var sensor in sensors)
			{
				SetSensorSettings(simulationData, sensor, simulationData.GetSensor(sensor), materialManager, dos, useAbsolutePath);
			}
		}
		/// <summary>
		/// Creates a measurement sensor with the wrapper's priority, gives it a definition-based
		/// uuid, adds it with that priority and registers it by subject.
		/// </summary>
		public static agxControl.MeasurementSensor CreateEventSensor(SimulationData simulationData, SensorWrapper wrapper, MaterialManager manager)
		{
			var sensor = new agxControl.MeasurementSensor(wrapper.SensorPriority);
			var candidate = GetUuidFromMonikerAndRoot(wrapper.Subject);
			sensor.setUuid(agx.Uuid.generateFromString(candidate));
			simulationData.Simulation.add(sensor, wrapper.SensorPriority);
			simulationData.AddSensor(wrapper.Subject, sensor);
			return sensor;
		}

		/// <summary>
		/// Constructs a unique file path based on the provided name.
		/// If the name is not rooted, it will be combined with the specified document path or its directory.
		/// If a file or directory with the constructed name already exists, a suffix will be added to ensure uniqueness.
		/// </summary>
		private static string ConstructParticleFileName(string name, string documentPath, bool useAbsolutePath)
		{
			// Blank or null names return the name itself or an empty string.
			if (string.IsNullOrWhiteSpace(name))
			{
				return name ?? string.Empty;
			}

			string dir = null;
			if (!string.IsNullOrEmpty(documentPath))
			{
				// documentPath may name a folder or a file; for a file, its folder is used.
				dir = Directory.Exists(documentPath) ? documentPath : Path.GetDirectoryName(documentPath);
			}
			// A relative name is resolved against that folder, and the result is made absolute.
			string candidate = Path.GetFullPath(Path.IsPathRooted(name) ? name : (dir != null ? Path.Combine(dir, name) : name));

			string ext = Path.GetExtension(candidate);
			string fileNameWithoutExt = Path.GetFileNameWithoutExtension(candidate);
			string containingDir = Path.GetDirectoryName(candidate);

			// The name is rebuilt unchanged as the first candidate.
			string newFileNameWithSuffix = Path.Combine(containingDir, fileNameWithoutExt + ext);
			int counter = 1;
			// Counts up until a free name is found: an existing "snap.agx" becomes "snap(1).agx",
			// then "snap(2).agx".
			while (File.Exists(newFileNameWithSuffix))
			{
				newFileNameWithSuffix = Path.Combine(containingDir, string.Format("{0}({1}){2}", fileNameWithoutExt, counter, ext));
				counter++;
			}

			// The chosen path is made relative to the document when absolute paths are not
			// requested.
			if (!useAbsolutePath)
			{
				newFileNameWithSuffix = SensorProperties.MakeRelativePath(newFileNameWithSuffix, documentPath);
			}

			return newFileNameWithSuffix;
		}

		/// <summary>
		/// Try to create the directory of the file given in 'candidate'. Give a warning if it fails.
		/// </summary>
		/// <returns>The directory path.</returns>
		private static string CreateDirectory(string candidate)
		{
			// A path without a folder gives an empty string.
			var d = Path.GetDirectoryName(candidate) ?? "";
			if (!Directory.Exists(d))
			{
				try
				{
					// Creating an empty path throws, which lands in the catch and logs a warning,
					// the same as a permission failure.
					Directory.CreateDirectory(d);
				}
				catch (Exception)
				{
					Logger.WarnUser(SimulationController.ActiveSimulationOrNull?.Document, "Can't create directory " + d + ". Make sure you have the correct write permissions.");
				}
			}
			// The folder is returned even when creating it failed.
			return d;
		}

		/// <summary>
		/// Configures one agx sensor from its wrapper by adding sensor events for each enabled
		/// behavior: teleport, sink, coloring, material switch, velocity, freeze, energy reset and
		/// recording. Journal load and record operations are then rebuilt, and data filters are
		/// set.
		/// </summary>
		private static void SetSensorSettings(SimulationData simulationData, SensorWrapper sensorWrapper, agxControl.MeasurementSensor sensor, MaterialManager materialManager, DynamicsObjects dos, bool useAbsolutePath)
		{
			sensor.setEnable(sensorWrapper.Enable);
			sensor.setName(sensorWrapper.Name);
			sensor.setEnableBlocker(sensorWrapper.IsBlocker);
			// Trigger flag 1 and the ACTIVE state are fixed for every sensor.
			sensor.setTriggerFlag(1);
			sensor.setMeasurementState(agxControl.MeasurementSensor.MeasurementState.ACTIVE);

			// The shape's center frame anchors the teleport and journal operations.
			var shapeInfo = GetShapeInfo(simulationData, sensorWrapper.DesignBodyMesh, dos);
			var centerFrame = GetCenterFrame(dos, shapeInfo);
			// Teleporting needs the flag, a target and a target that is not deleted; the target's
			// agx sensor and center frame are looked up.
			if (sensorWrapper.EnableTeleportToSensor && sensorWrapper.TeleportTargetSensor != null && !sensorWrapper.TeleportTargetSensor.IsDeleted)
			{
				var TeleportTargetSensor = Wrappers.V1.DynamicsCustomWrapper<SensorWrapper>.TryGetWrapper(sensorWrapper.TeleportTargetSensor, false);
				var target = simulationData.GetSensor(TeleportTargetSensor);

				var targetDesignBodyMesh = TeleportTargetSensor.DesignBodyMesh;
				var targetShapeInfo = GetShapeInfo(simulationData, targetDesignBodyMesh, dos);
				var targetCenterFrame = GetCenterFrame(dos, targetShapeInfo);

				// The teleport uses the time dilation, the false flag passed as given, and both
				// center frames.
				var teleport = new agxControl.TeleportToSensorOperation("TeleportOperation", target, sensorWrapper.TeleportTimeDilation, false, centerFrame, targetCenterFrame);
				sensor.addSensorEvent(teleport);
			}

			// A sink removes particles and rigid bodies through two separate events.
			if (sensorWrapper.IsSink)
			{
				var removeParticles = new agxControl.RemoveParticles("RemoveParticles");
				sensor.addSensorEvent(removeParticles);

				var removeBodies = new agxControl.RemoveRigidBody("RemoveBodies", true);
				sensor.addSensorEvent(removeBodies);
			}

			if (sensorWrapper.IsColoringParticles)
			{
				var blend = sensorWrapper.BlendColor;
				var col = sensorWrapper.ParticleColor;
				// Each color channel is divided by 255 before being passed as an agx vector.
				var coloring = new agxControl.ColorParticles("ColorParticles", new agx.Vec3(col[0] / 255, col[1] / 255, col[2] / 255), blend);
				sensor.addSensorEvent(coloring);
			}

			if (sensorWrapper.IsMaterialSwitcher)
			{
				// A missing switch material is passed as null to GetOrCreateAgXMaterial.
				var material = sensorWrapper.SwitchMaterial != null ? new Material(sensorWrapper.SwitchMaterial) : null;
				var agxMaterial = materialManager.GetOrCreateAgXMaterial(material);
				var switcher = new agxControl.ReplaceParticleMaterialOperation("ReplaceMaterials", agxMaterial.getName());
				sensor.addSensorEvent(switcher);
			}

			if (sensorWrapper.SetParticleVelocity)
			{
				agx.Vec3 transl = new agx.Vec3();
				agx.Vec3 rot = new agx.Vec3();
				transl = new agx.Vec3(sensorWrapper.ParticleTranslationVelocity[0], sensorWrapper.ParticleTranslationVelocity[1], sensorWrapper.ParticleTranslationVelocity[2]);
				rot = new agx.Vec3(sensorWrapper.ParticleAngularVelocity[0], sensorWrapper.ParticleAngularVelocity[1], sensorWrapper.ParticleAngularVelocity[2]);
				// Translational and angular velocities, plus the local frame flag.
				var transform = new agxControl.SetVelocityOperation("SetParticleVelocity", transl, rot, sensorWrapper.UseLocalFrameForVelocity);
				sensor.addSensorEvent(transform);
			}

			if (sensorWrapper.EnableFreezeParticles)
			{
				// FREEZE is the default, and any mode other than the two listed keeps it.
				var freezeMode = agxControl.MakeParticleKinematicOperation.ParticleFreezeMode.FREEZE;
				switch (sensorWrapper.ParticleFreezeMode)
				{
					case SensorWrapper.KinematicFreezeMode.FREEZE:
						freezeMode = agxControl.MakeParticleKinematicOperation.ParticleFreezeMode.FREEZE;
						break;
					case SensorWrapper.KinematicFreezeMode.UNFREEZE:
						freezeMode = agxControl.MakeParticleKinematicOperation.ParticleFreezeMode.UNFREEZE;
						break;
				}
				var particleFreezeHandler = new agxControl.MakeParticleKinematicOperation("MakeParticlesKinematic", freezeMode);
				sensor.addSensorEvent(particleFreezeHandler);
			}

			if(sensorWrapper.EnableResetParticleContactEnergy)
            {
				var particleEnergyHandler = new agxControl.ResetParticleContactEnergyOperation("ResetParticleContactEnergy", sensorWrapper.ResetParticleContactEnergyValue);
				sensor.addSensorEvent(particleEnergyHandler);
			}

			if (sensorWrapper.IsRecordingData)
			{
				string path = SimulationController.ActiveSimulationOrNull.Document.Path;
				string logPath = SelsaToPlugin.TempJournalPath + "\\tempLogFile";
				if (path != "")
				{
					var documentName = Path.GetFileNameWithoutExtension(path);
					logPath = ".\\" + documentName + "_" + sensorWrapper.Name;
				}
				// The recorder takes the sampling stride and the record-once flag from the
				// wrapper.
				var recorder = new agxControl.ParticleContactDumper("RecordParticleInformation", logPath, sensorWrapper.SensorSamplingStride, sensorWrapper.IsRecordingContactOnce);
				sensor.addSensorEvent(recorder);
			}

			// Load and record operations are rebuilt separately, because that method first removes
			// earlier ones.
			CreateSensorLoadRecordOperations(dos, simulationData, sensor, sensorWrapper, materialManager, useAbsolutePath);

			// The filter samples at 1/Frequency with a fixed 2.0 period.
			if (sensorWrapper.EnableFMIDataFilters)
			{
				sensor.setEnableDataFilter(sensorWrapper.EnableFMIDataFilters);
				sensor.setFilterSamplingTime(1.0 / dos.SimWrapper.Frequency);
				sensor.setFilterPeriodTime(2.0);
			}
		}

		/// <summary>
		/// Resolves a mesh to its geometry wrapper and the buffered shape info.
		/// </summary>
		private static ShapeInfo GetShapeInfo(SimulationData simulationData, DesignBodyMesh mesh, DynamicsObjects dos)
		{
			var geom = dos.GetGeometryFromDesignBodyMesh(new DesignBodyKey(mesh));
			return simulationData.MeshBuffer.GetShape(geom, dos.SimWrapper);
		}

		/// <summary>
		/// Builds a frame from the shape matrix. For trimeshes it moves the frame to the geometry
		/// center; for other shapes it resets the rotation and keeps the translation.
		/// </summary>
		private static agx.Frame GetCenterFrame(DynamicsObjects dos, ShapeInfo shapeInfo)
		{
			// A fresh collector means problems found here are not reported to the user.
			var badShapes = new BadShapes();
			agx.AffineMatrix4x4 shapeMatrix;
			var geom = shapeInfo.GetShapeAndMatrix(out shapeMatrix, badShapes, dos, false);
			var centerFrame = new agx.Frame(shapeMatrix);
			if (shapeInfo.HasAgxTrimesh)
				centerFrame.setTranslate(geom.getCenter());
			else
				centerFrame.setRotate(new agx.EulerAngles(0, 0, 0));
			return centerFrame;
		}

		/// <summary>
		/// Removes this sensor's previously registered operations, then adds the particle journal
		/// recording, snapshot writes and journal loading that the wrapper enables. Because of the
		/// removal step it can run again on the same sensor.
		/// </summary>
		public static void CreateSensorLoadRecordOperations(DynamicsObjects dos, SimulationData simulationData, agxControl.MeasurementSensor sensor, SensorWrapper sensorWrapper, MaterialManager materialManager, bool useAbsolutePath)
		{
			var shapeInfo = GetShapeInfo(simulationData, sensorWrapper.DesignBodyMesh, dos);
			var centerFrame = GetCenterFrame(dos, shapeInfo);

			// The operation ids are copied to a list first, because removing while iterating would
			// change the collection.
			foreach (var uuid in simulationData.GetSensorOperationUuids().ToList())
			{
				var removalCandidate = sensor.getSensorEvent(uuid);
				if (removalCandidate != null)
				{
					sensor.removeSensorEvent(removalCandidate);
					simulationData.RemoveSensorOperation(uuid);
				}
			}

			// Journal recording runs only while an external simulation export is in progress and a
			// path is set.
			if (sensorWrapper.EnableRecordParticleJournal && LaunchExternalSimulationCapsule.IsCurrentlyExportingExternalSimulation && sensorWrapper.RecordParticleJournalFilePath != null && sensorWrapper.RecordParticleJournalFilePath != "")
			{
				var record_path = sensorWrapper.RecordParticleJournalFilePath;
				if(useAbsolutePath)
                {
					// The stored path is resolved against the document path when absolute paths
					// are used.
					record_path = SensorProperties.MakeAbsolutePath(record_path, dos.Document.Path);
					Logger.Spam(dos.Document, "Converting relative path to absolute path " + record_path);
                }

				// A folder that cannot be created is warned about, and the operation is still
				// added.
				CreateDirectory(record_path);
				var recorder = new agxControl.RecordParticleJournalOperation("RecordParticleJournalOperation", record_path, sensorWrapper.BeginParticleStoreOnContact, centerFrame);
				simulationData.AddSensorOperation(recorder);
				sensor.addSensorEvent(recorder);
			}
			if (sensorWrapper.EnableParticleSnapShot && sensorWrapper.ParticleSnapShotJournalFilePath != null && sensorWrapper.ParticleSnapShotJournalFilePath != "")
			{
				var path = sensorWrapper.ParticleSnapShotJournalFilePath;
				if (useAbsolutePath)
				{
					path = SensorProperties.MakeAbsolutePath(path, dos.Document.Path);
					Logger.Spam(dos.Document, "Converting relative path to absolute path " + path);
				}

				// The snapshot count is the duration divided by the interval, truncated: duration
				// 10 s at 3 s gives 3 snapshots, at 3, 6 and 9 s.
				int count = 1;
				if (sensorWrapper.EnableParticleSnapShotInterval)
				{
					count = (int)(StructureUtils.LoadSimulationWrapper(StructureUtils.TryGetSimulationController(sensorWrapper.Subject.Document).Document).Duration
								  / sensorWrapper.ParticleSnapShotTime);

					// A "{t}" placeholder is added when it is missing: "out/snap.agx" becomes
					// "out/snap_{t}s.agx".
					if (!path.Contains("{t}"))
					{
						path = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + "_{t}s" + Path.GetExtension(path));
					}
				}
				for (int j = 1; j <= count; j++)
				{
					// The snapshot time is formatted with the arguments 3 and 1 and replaces
					// "{t}". A null result becomes empty.
					var parseTime = ConversionUtils.FormatDoubleWithPrecisionAndPrefixZeros(j * sensorWrapper.ParticleSnapShotTime, 3, 1) ?? "";
					string newPath = path.Replace("{t}", parseTime);
					// An existing file gets a numbered free name from ConstructParticleFileName.
					if (File.Exists(newPath))
					{
						newPath = ConstructParticleFileName(newPath, dos.Document.Path, useAbsolutePath);
					}
					CreateDirectory(newPath);
					var recorder = new agxControl.WriteParticleDataToAGXOperation("RecordParticleShapshotJournalOperation",
																			  newPath, j * sensorWrapper.ParticleSnapShotTime, centerFrame);
					// Snapshots whose time has already passed are not added; at 4 s, snapshots at
					// 3 s and 6 s add only the 6 s one.
					if (simulationData.Simulation.getTimeStamp() <= j * sensorWrapper.ParticleSnapShotTime)
					{
						simulationData.AddSensorOperation(recorder);
						sensor.addSensorEvent(recorder);
					}
				}
			}
			// Loading is set up only when a path is given and the load start time has not passed.
			if (sensorWrapper.EnableLoadParticleJournal
			   && sensorWrapper.LoadParticleJournalFilePath != null && sensorWrapper.LoadParticleJournalFilePath != ""
			   && simulationData.Simulation.getTimeStamp() <= sensorWrapper.StartLoadingParticleFileAfter)
			{
				var load_path = sensorWrapper.LoadParticleJournalFilePath;
				if (useAbsolutePath)
				{
					load_path = SensorProperties.MakeAbsolutePath(load_path, dos.Document.Path);
					Logger.Spam(dos.Document, "Converting relative path to absolute path " + load_path);
				}

				var material = sensorWrapper.LoadParticleJournalMaterial != null ? new Material(sensorWrapper.LoadParticleJournalMaterial) : null;
				var agxMaterial = materialManager.GetOrCreateAgXMaterial(material);
				// The exact extension ".agxJournal" picks the journal loader, and any other
				// extension uses the agx file loader.
				if (Path.GetExtension(load_path) == ".agxJournal")
				{
					var journal = new agxControl.LoadParticleJournalOperation("LoadParticleJournalOperation", load_path, sensorWrapper.StartLoadingParticleFileAfter,
																		agxMaterial, centerFrame);
					simulationData.AddSensorOperation(journal);
					sensor.addSensorEvent(journal);
				}
				else // if .agx
				{
					var agxLoader = new agxControl.LoadParticleAGXFileOperation("LoadParticleJournalOperation", load_path, sensorWrapper.StartLoadingParticleFileAfter,
																		agxMaterial, centerFrame);
					simulationData.AddSensorOperation(agxLoader);
					sensor.addSensorEvent(agxLoader);
				}
			}
		}

		/// <summary>
		/// Creates a particle or rigid body emitter according to the wrapper's mode, applies the
		/// common settings and a definition-based uuid, links it to its geometry when enabled, then
		/// adds and registers it. A rigid body emitter without a complete distribution is skipped
		/// with a warning, and null is returned.
		/// </summary>
		public static agx.Emitter CreateEmitter(SimulationData simulationData, Wrappers.V1.EmitterWrapper wrapper, MaterialManager materialManager, Wrappers.V1.ParticleSystemWrapper ps, DynamicsObjects dos)
		{
			agx.Emitter emitter = null;

			if (wrapper.Mode == Wrappers.V1.EmitterWrapper.EmitterMode.PARTICLE)
			{
				var particleEmitter = new agx.ParticleEmitter(simulationData.GetParticleSystem(ps));
				SetParticleEmitterSettings(wrapper, particleEmitter, dos);
				emitter = particleEmitter;
			}
			else if (wrapper.Mode == Wrappers.V1.EmitterWrapper.EmitterMode.RIGID_BODIES)
			{
				// The distribution must exist and all of its models must be complete.
				if (wrapper.BodyDistribution != null && wrapper.BodyDistribution.AllModelsAreComplete())
				{
					var rbEmitter = new agx.RigidBodyEmitter();
					SetBodyEmitterSettings(simulationData, dos, wrapper, rbEmitter, materialManager);
					emitter = rbEmitter;
				}
				else
				{
					Logger.WarnUser(dos.Document, string.Format("Emitter `{0}` is missing a valid Body Distribution: ignored.", wrapper.Name));
				}
			}

			if (emitter != null)
			{
				SetEmitterSettings(dos, wrapper, emitter);

				// We have to store how you were defined, not where you happen to be.
				var candidate = GetUuidFromMonikerAndRoot(wrapper.Subject);
				emitter.setUuid(agx.Uuid.generateFromString(candidate));

				// The geometry is cleared first and set only when the mesh's geometry is enabled,
				// so a disabled geometry leaves the emitter without one.
				emitter.setGeometry(null);
				DesignBodyMesh dBody = wrapper.DesignBodyMesh;
				if (dos.DesignBodyMeshesToGeoms[new DesignBodyKey(dBody)].GetHierarchicalEnable(dos))
				{
					Wrappers.V1.GeometryWrapper geomwrapper = dos.GetGeometryFromDesignBodyMesh(new DesignBodyKey(wrapper.DesignBodyMesh));
					agxCollide.Geometry g = simulationData.GetAgxGeometry(geomwrapper.Subject);
					emitter.setGeometry(g);
				}

				// The emitter is added with the false flag passed as given, then registered by
				// subject.
				simulationData.Simulation.add(emitter, false);
				simulationData.AddEmitter(wrapper.Subject, emitter);
			}

			return emitter;
		}

		/// <summary>
		/// Copies the name, enable state, flow rate, velocity, maximum quantity, render flags,
		/// collision groups and fixed position and rotation to the emitter.
		/// </summary>
		private static void SetEmitterSettings(DynamicsObjects dos, Wrappers.V1.EmitterWrapper emitterWrapper, agx.Emitter emitter)
		{
			emitter.setName(emitterWrapper.Name);
			emitter.setEnable(emitterWrapper.GetHierarchicalEnable(dos));
			//There's only one way to emit particles right now, flow rate.
			emitter.setQuantity(agx.Emitter.Quantity.FLOW_RATE_MASS);
			// The rate is read as mass flow, since the quantity is FLOW_RATE_MASS.
			emitter.setRate(emitterWrapper.EmitterRate);
			var flowVel = emitterWrapper.EmitterFlowVelocity;
			emitter.setVelocity(new agx.Vec3(flowVel[0], flowVel[1], flowVel[2]));

			// Emission stops once the emitted total reaches MaximumMass.
			emitter.setMaximumEmittedQuantity(emitterWrapper.MaximumMass);

			emitter.setEnableOverrideRenderSettings(true);
			emitter.setEnableRenderEmittedObjects(true);

			// Emitted objects join these named groups; null group wrappers are skipped.
			foreach (var colGroup in emitterWrapper.CollisionGroups)
			{
				var group = SpaceClaim.Api.V251.CustomWrapper<Wrappers.V1.GroupWrapper>.GetWrapper((SpaceClaim.Api.V251.CustomObject)colGroup);
				if (group != null)
				{
					emitter.addCollisionGroup(group.Name);
				}
			}

			emitter.setUseFixedPosition(emitterWrapper.UseFixedPosition);
			var fixedPos = emitterWrapper.EmitterFixedPosition;
			emitter.setFixedPositionOffset(new agx.Vec3(fixedPos[0], fixedPos[1], fixedPos[2]));
			emitter.setUseFixedRotation(emitterWrapper.UseFixedRotation);
			var fixedRot = emitterWrapper.EmitterFixedRotation;
			// The fixed rotation uses Euler angles in XYZ static convention.
			emitter.setFixedRotationOffset(new agx.Quat(new agx.EulerAngles(fixedRot[0], fixedRot[1], fixedRot[2], agx.EulerConvention.XYZ_S)));
		}

		/// <summary>
		/// Builds a mass-rate distribution table with one model per body model that has a valid,
		/// enabled template. Each template body is marked with properties and given an anchor
		/// frame. Invalid or disabled templates are warned about and skipped.
		/// </summary>
		private static agx.Emitter.DistributionTable CreateBodyDistTable(SimulationData simulationData, DynamicsObjects dos, Wrappers.V1.BodyDistributionWrapper wrapper, MaterialManager manager)
		{
			agx.Emitter.DistributionTable table = new agx.Emitter.DistributionTable(agx.Emitter.Quantity.FLOW_RATE_MASS);
			foreach (var model in wrapper.BodyModels)
			{
				if (model.HasValidTemplate)
				{
					var template = model.TemplateWrapper;
					var templateRigidbody = template.RigidBodyWrapper;
					if (templateRigidbody.GetHierarchicalEnable(dos))
					{
						// The template body must already exist in the simulation; it is looked up
						// by subject.
						var rbpm = simulationData.GetAgxBody(templateRigidbody.Subject);

						// Calculate anchorpoint for the template
						var rbPos = templateRigidbody.GetBoundingBox();
						var rbfm = new agx.ObserverFrame(rbpm);
						// The anchor's local position is the body position minus the bounding box
						// center; body (2,0,0) with center (2.5,0,0) gives (-0.5,0,0).
						rbfm.setLocalPosition(rbpm.getPosition() - ConversionUtils.ToVector(rbPos.Center));

						// The template body is tagged with "RigidBodyDEM" and its template id as
						// properties.
						rbpm.getPropertyContainer().addPropertyBool("RigidBodyDEM", true);
						rbpm.getPropertyContainer().addPropertyString("TemplateUUID", model.TemplateWrapper.GetObjectUUID);
						var agxModel = new agx.RigidBodyEmitter.DistributionModel(rbpm, model.ProbabilityWeight, rbfm);
						table.addModel(agxModel);
						// Cached template data is cleared, then the render shape is fetched again
						// for this template.
						simulationData.TemplateData.ClearTemplateData(template);

						System.Drawing.Color? renderColor;
						simulationData.TemplateData.GetRenderShape(template, dos, StructureUtils.TryGetSimulationController(dos.Document), out renderColor);
					}
					else
					{
						Logger.WarnUser(null, "Tried to add disabled RigidBody {0} to model {1}, skipping", templateRigidbody.Name, model.Name);
					}
				}
				else
				{
					Logger.WarnUser(null, "Modelwrapper {0} did not have a valid Template {1}, skipping.", model.Name, model.TemplateWrapper?.Name);
				}
			}
			return table;
		}

		private static void SetBodyEmitterSettings(SimulationData simulationData, DynamicsObjects dos, Wrappers.V1.EmitterWrapper wrapper, agx.RigidBodyEmitter emitter, MaterialManager manager)
		{
			if (wrapper.BodyDistribution != null)
			{
				// Tables are cached per distribution, so emitters that share one distribution
				// share one table.
				agx.Emitter.DistributionTable distTable = simulationData.GetBodyDistribution(wrapper.BodyDistribution);
				if (distTable == null)
				{
					distTable = CreateBodyDistTable(simulationData, dos, wrapper.BodyDistribution, manager);
					simulationData.AddBodyDistribution(wrapper.BodyDistribution.Subject, distTable);
				}
				emitter.setDistributionTable(distTable);
			}
		}

		/// <summary>
		/// Sets the particle color, lifetime, distribution table and moisture. A particle
		/// distribution gives one weighted model per entry; without one, a single model of weight
		/// 1.0 is built from the emitter's own radius and material.
		/// </summary>
		private static void SetParticleEmitterSettings(Wrappers.V1.EmitterWrapper emitterWrapper, agx.ParticleEmitter emitter, DynamicsObjects dos)
		{
			var color = emitterWrapper.CreatedParticlesColor;
			// Color channels are divided by 255, and alpha is fixed at 1.
			emitter.setColor(new agx.Vec4(color[0] / 255, color[1] / 255, color[2] / 255, 1));
			emitter.setLife(emitterWrapper.ParticleLifeTime);

			// Materials come from the active controller's material manager.
			SimulationController controller = SimulationController.ActiveSimulationOrNull;

			if (emitterWrapper.ParticleDistribution != null)
			{
				agx.Emitter.DistributionTable table = new agx.Emitter.DistributionTable(agx.Emitter.Quantity.FLOW_RATE_MASS);
				emitterWrapper.ParticleDistribution.ParticleModels.ForEach(x =>
				{
					var material = x.Material != null ? new Material(x.Material) : null;
					agx.Material mat = controller.MaterialManager.GetOrCreateAgXMaterial(material);
					agx.Emitter.DistributionModel model = new agx.ParticleEmitter.DistributionModel(x.ParticleRadius, mat, x.Weight);
					table.addModel(model);
				});

				// The stored seed is applied only when random seeding is off.
				if (!emitterWrapper.UseRandomDistributionSeed)
				{
					table.setSeed(emitterWrapper.DisitrubtionSeed);
				}
				emitter.setDistributionTable(table);
			}
			else
			{
				agx.Emitter.DistributionTable table = new agx.Emitter.DistributionTable(agx.Emitter.Quantity.FLOW_RATE_MASS);
				var material = emitterWrapper.ParticleMaterial != null ? new Material(emitterWrapper.ParticleMaterial) : null;
				agx.Material mat = controller.MaterialManager.GetOrCreateAgXMaterial(material);
				agx.Emitter.DistributionModel model = new agx.ParticleEmitter.DistributionModel(emitterWrapper.ParticleRadius, mat, 1.0);
				table.addModel(model);
				emitter.setDistributionTable(table);
			}

			if (emitterWrapper.EnableParticleMoisture)
			{
				emitter.setEnableMoisture(true);
				emitter.setDefaultMoisture(emitterWrapper.DefaultMoisture);
			}
		}

		/// <summary>
		/// Sets the system's material, the per-particle mass computed from radius and density, the
		/// radius and a definition-based uuid.
		/// </summary>
		private static void SetParticleSystemSettings(SimulationData simulationData, Wrappers.V1.ParticleSystemWrapper psWrapper, agx.ParticleSystem particleSystem, MaterialManager materialManager)
		{
			var material = psWrapper.Material != null ? new Material(psWrapper.Material) : null;
			var agxMaterial = materialManager.GetOrCreateAgXMaterial(material);
			particleSystem.setMaterial(agxMaterial);
			// A sphere's volume times density: radius 0.01 and density 2000 give about 0.00838.
			particleSystem.setParticleMass(4.0 / 3 * Math.PI * Math.Pow(psWrapper.ParticleRadius, 3) * agxMaterial.getBulkMaterial().getDensity());
			particleSystem.setParticleRadius(psWrapper.ParticleRadius);

			// We have to store how you were defined, not where you happen to be.
			var candidate = GetUuidFromMonikerAndRoot(psWrapper.Subject);
			particleSystem.setUuid(agx.Uuid.generateFromString(candidate));
		}

		/// <summary>
		/// Adds a simulation add-event listener. Without the granular license, it is capped at one
		/// active and one emitted entry.
		/// </summary>
		public static agxSDK.SimulationAddEventListener CreateParticleListener(SimulationData simulationData)
		{
			var listener = new agxSDK.SimulationAddEventListener();
			if (!LicenseControl.IsGranularEnabled)
			{
				listener.setMaxNumberOfActiveNss(1);
				listener.setMaxNumberOfEmittedNss(1);
			}
			simulationData.Simulation.add(listener);
			return listener;
		}

		/// <summary>
		/// Creates a granular body system, adds it to the simulation, then applies its settings.
		/// </summary>
		public static agx.ParticleSystem CreateParticleSystem(SimulationData simulationData, Wrappers.V1.ParticleSystemWrapper wrapper, MaterialManager materialManager)
		{
			agx.ParticleSystem agxPS = new agx.GranularBodySystem();
			simulationData.Simulation.add(agxPS);
			SetParticleSystemSettings(simulationData, wrapper, agxPS, materialManager);
			return agxPS;
		}

		/// <summary>
		/// Gives the emitter on this mesh the new geometry, provided both exist.
		/// </summary>
		private static void CoupleWithEmitter(SimulationData simulationData, DesignBodyMesh dbody, Wrappers.V1.GeometryWrapper geomwrapper,
						 agxCollide.Geometry geometry, DynamicsObjects cos)
		{
			// Set emitter geometry
			var emitterwrapper = cos.GetEmitterFromDesignBodyMesh(dbody);
			if (emitterwrapper != null && geometry != null)
			{
				var emitter = simulationData.GetEmitter(emitterwrapper);
				if (emitter != null)
				{
					emitter.setGeometry(geometry);
				}
			}

		}

		/// <summary>
		/// Gives the sensor on this mesh the new geometry, provided both exist.
		/// </summary>
		private static void CoupleWithSensor(SimulationData simulationData, DesignBodyMesh dBody, Wrappers.V1.GeometryWrapper geomwrapper, agxCollide.Geometry geometry, DynamicsObjects cos)
		{
			// Set sensor geometry
			var sensorWrapper = cos.GetSensorFromDesignBodyMesh(dBody);
			if (sensorWrapper != null && geometry != null)
			{
				var sensor = simulationData.GetSensor(sensorWrapper);
				if (sensor != null)
				{
					sensor.setGeometry(geometry);
				}
			}
		}

		// Takes shape and changes it depending on the SurfaceModifier assigned to it
		public static agxCollide.Trimesh GetModifiedShapeFromSurfaceModifier(SimulationData simulationData, Wrappers.V1.GeometryWrapper geometry,
											 agxCollide.Shape shape, DynamicsObjects cos, bool geometryWasDirty)
		{
			Wrappers.V1.SurfaceModifierWrapper surfaceModifier = null;
			// Proceeds only when a modifier is mapped to this mesh and its own mesh equals the
			// geometry's mesh.
			if (cos.DesignBodyMeshesToSurfaceModifiers.TryGetValue(new DesignBodyKey(geometry.DesignBodyMesh), out surfaceModifier) && surfaceModifier.DesignBodyMesh.Equals(geometry.DesignBodyMesh))
			{
				var trimesh = shape as agxCollide.Trimesh;
				// Only trimesh shapes can be modified; any other shape is warned about and gives
				// null.
				if (trimesh == null)
				{
					Logger.WarnUser(surfaceModifier.Subject.Document, "Could not bump collision geometry of body " +
								surfaceModifier.DesignBodyMesh.DesignBody.Master.Name + ", the shape was not a trimesh primitive.");
					return null;
				}

				agxCollide.Trimesh transformedTrimesh = null;
				try
				{
					using (new ScopeLogger(surfaceModifier.Subject.Document, "BumpCylinderMeshUsingGaussianHeightMap on geometry: {0}",
									  surfaceModifier.DesignBodyMesh.DesignBody.Master.Name))
					{
						// The fifth argument is the dirty state from before CreateAgxGeometry
						// forced it.
						transformedTrimesh = Wrappers.V1.SurfaceModifierUtils.ModifyTrimeshFromModifierAndGeometry(trimesh, geometry, surfaceModifier, geometryWasDirty);
					}
				}
				catch (Exception ex)
				{
					Logger.ErrorUser(surfaceModifier.Subject.Document, ex.Message);
					return null;
				}

				// The dirty flag is cleared only after a successful change. Exceptions are logged
				// and return null without clearing it.
				surfaceModifier.IsDirty = false;
				return transformedTrimesh;
			}
			return null;
		}

		/// <summary>
		/// Picks one value from a three-element vector: "x", "y" and "z" read indices 0 to 2, and
		/// "magnitude" gives the length, so (3,4,0) gives 5. Known names return a double; anything
		/// else returns an int 0.
		/// </summary>
		private static object GetDefaultValueFromVector(double[] axis, string callstring)
		{
			switch (callstring)
			{
				case "x":
					return axis[0];
				case "y":
					return axis[1];
				case "z":
					return axis[2];
				case "magnitude":
					return Math.Sqrt(axis[0] * axis[0] + axis[1] * axis[1] + axis[2] * axis[2]);

			}
			return 0;
		}

		/// <summary>
		/// "enable" returns the hierarchical enable. Vector call strings drop their prefix and dot,
		/// so "velocity.x" reads InitialVelocityAxis[0] and "angularVelocity.magnitude" gives the
		/// length of the initial angular velocity.
		/// </summary>
		private static object GetDefaultValueFromRigidBody(Wrappers.V1.RigidBodyWrapper rbWrap, DynamicsObjects dos, string callstring)
		{
			switch (callstring)
			{
				case "enable":
					return rbWrap.GetHierarchicalEnable(dos);
				case var s when callstring.StartsWith("velocity"):
					return GetDefaultValueFromVector(rbWrap.InitialVelocityAxis, callstring.Substring("velocity.".Length));
				case var s when callstring.StartsWith("angularVelocity"):
					return GetDefaultValueFromVector(rbWrap.InitialAngularVelocityAxis, callstring.Substring("angularVelocity.".Length));
				case var s when callstring.StartsWith("force"):
					return GetDefaultValueFromVector(rbWrap.InitialVelocityAxis, callstring.Substring("force.".Length));
				case var s when callstring.StartsWith("torque"):
					return GetDefaultValueFromVector(rbWrap.InitialVelocityAxis, callstring.Substring("torque.".Length));
			}
			return 0;
		}

		/// <summary>
		/// Maps "translation.x" through "rotation.z" to the six lock elasticities, and anything
		/// else to 0.
		/// </summary>
		private static object GetDefaultElasticity(Wrappers.V1.ConstraintWrapper constraint, string callstring)
		{
			switch (callstring)
			{
				case "translation.x":
					return constraint.LockElasticityXTranslation;
				case "translation.y":
					return constraint.LockElasticityYTranslation;
				case "translation.z":
					return constraint.LockElasticityZTranslation;
				case "rotation.x":
					return constraint.LockElasticityXRotation;
				case "rotation.y":
					return constraint.LockElasticityYRotation;
				case "rotation.z":
					return constraint.LockElasticityZRotation;
			}
			return 0;
		}

		/// <summary>
		/// Handles call strings common to all joints: "enable", "compliance.&lt;axis&gt;" as
		/// 1/elasticity, and "elasticity.&lt;axis&gt;". An elasticity of 1e8 gives compliance 1e-8.
		/// For any other string it returns false with a null value.
		/// </summary>
		private static bool GetDefaultValueFromJoint(Wrappers.V1.ConstraintWrapper constraint, string callstring, out object value)
		{
			if (callstring == "enable")
			{
				value = constraint.GetHierarchicalEnable(null);
				return true;
			}
			else if (callstring.StartsWith("compliance"))
			{
				// With an unknown axis the elasticity is an int 0, and the dynamic division 1.0/0
				// gives positive infinity.
				value = 1.0 / (dynamic)GetDefaultElasticity(constraint, callstring.Substring("compliance.".Length));
				return true;
			}
			else if (callstring.StartsWith("elasticity"))
			{
				value = GetDefaultElasticity(constraint, callstring.Substring("elasticity.".Length));
				return true;
			}
			value = null;
			return false;
		}


		/// <summary>
		/// Selects which secondary constraint a call string refers to; Spring reads the wrapper's
		/// Lock fields.
		/// </summary>
		private enum SecondaryType
        {
			Spring,
			Motor,
			Range,
		};
		/// <summary>
		/// "min" and "max" read the linear force range of the selected secondary; any other string
		/// returns false.
		/// </summary>
		private static bool GetDefaultValueFromLinearForceRange(Wrappers.V1.ConstraintWrapper constraint, string callstring, SecondaryType type, out object value)
		{
			if (callstring == "min")
			{
				if (type == SecondaryType.Motor)
				{
					value = constraint.LinearMotorMinForce;
					return true;
				}
				if (type == SecondaryType.Range)
				{
					value = constraint.LinearRangeMinForce;
					return true;
				}
				if (type == SecondaryType.Spring)
				{
					value = constraint.LinearLockMinForce;
					return true;
				}
				value = null;
				return false;
			}
			if (callstring == "max")
			{
				if (type == SecondaryType.Motor)
				{
					value = constraint.LinearMotorMaxForce;
					return true;
				}
				if (type == SecondaryType.Range)
				{
					value = constraint.LinearRangeMaxForce;
					return true;
				}
				if (type == SecondaryType.Spring)
				{
					value = constraint.LinearLockMaxForce;
					return true;
				}
				value = null;
				return false;
			}
			value = null;
			return false;
		}

		private static bool GetDefaultValueFromAngularForceRange(Wrappers.V1.ConstraintWrapper constraint, string callstring, SecondaryType type, out object value)
		{
			if (callstring == "min")
			{
				if (type == SecondaryType.Motor)
				{
					value = constraint.AngularMotorMinForce;
					return true;
				}
				if (type == SecondaryType.Range)
				{
					value = constraint.AngularRangeMinForce;
					return true;
				}
				if (type == SecondaryType.Spring)
				{
					value = constraint.AngularLockMinForce;
					return true;
				}
				value = null;
				return false;
			}
			if (callstring == "max")
			{
				if (type == SecondaryType.Motor)
				{
					value = constraint.AngularMotorMaxForce;
					return true;
				}
				if (type == SecondaryType.Range)
				{
					value = constraint.AngularRangeMaxForce;
					return true;
				}
				if (type == SecondaryType.Spring)
				{
					value = constraint.AngularLockMaxForce;
					return true;
				}
				value = null;
				return false;
			}
			value = null;
			return false;
		}

		/// <summary>
		/// Shared parsing for linear secondaries: "enable", "compliance" as 1/elasticity,
		/// "elasticity", and "forceLimit.min" or "forceLimit.max". StartsWith means "compliance"
		/// with any suffix reads the same value.
		/// </summary>
		private static bool GetDefaultValueFromLinearSecondaryConstraint(Wrappers.V1.ConstraintWrapper constraint, string callstring, SecondaryType type, out object value)
		{
			if (callstring == "enable")
			{
				if (type == SecondaryType.Motor)
				{
					value = constraint.LinearMotorEnabled;
				}
				else if (type == SecondaryType.Range)
				{
					value = constraint.LinearRangeEnabled;
				}
				else if (type == SecondaryType.Spring)
				{
					value = constraint.LinearLockEnabled;
				}
				else
				{
					value = 0;
				}
				return true;
			}
			else if (callstring.StartsWith("compliance"))
			{
				if (type == SecondaryType.Motor)
				{
					value = 1 / constraint.LinearMotorElasticity;
				}
				else if (type == SecondaryType.Range)
				{
					value = 1 / constraint.LinearRangeElasticity;
				}
				else if (type == SecondaryType.Spring)
				{
					value = 1 / constraint.LinearLockElasticity;
				}
				else
				{
					value = 0;
				}
				return true;
			}
			else if (callstring.StartsWith("elasticity"))
			{
				if (type == SecondaryType.Motor)
				{
					value = constraint.LinearMotorElasticity;
				}
				else if (type == SecondaryType.Range)
				{
					value = constraint.LinearRangeElasticity;
				}
				else if (type == SecondaryType.Spring)
				{
					value = constraint.LinearLockElasticity;
				}
				else
				{
					value = 0;
				}
				return true;
			}
			else if (callstring.StartsWith("forceLimit"))
			{
				return GetDefaultValueFromLinearForceRange(constraint, callstring.Substring("forceLimit.".Length), type, out value);
			}
			value = null;
			return false;
		}

		/// <summary>
		/// Same as the linear parser, but with angular fields and a "torqueLimit" prefix.
		/// </summary>
		private static bool GetDefaultValueFromAngularSecondaryConstraint(Wrappers.V1.ConstraintWrapper constraint, string callstring, SecondaryType type, out object value)
		{
			if (callstring == "enable")
			{
				if (type == SecondaryType.Motor)
				{
					value = constraint.AngularMotorEnabled;
				}
				else if (type == SecondaryType.Range)
				{
					value = constraint.AngularRangeEnabled;
				}
				else if (type == SecondaryType.Spring)
				{
					value = constraint.AngularLockEnabled;
				}
				else
				{
					value = 0;
				}
				return true;
			}
			else if (callstring.StartsWith("compliance"))
			{
				if (type == SecondaryType.Motor)
				{
					value = 1 / constraint.AngularMotorElasticity;
				}
				else if (type == SecondaryType.Range)
				{
					value = 1 / constraint.AngularRangeElasticity;
				}
				else if (type == SecondaryType.Spring)
				{
					value = 1 / constraint.AngularLockElasticity;
				}
				else
				{
					value = 0;
				}
				return true;
			}
			else if (callstring.StartsWith("elasticity"))
			{
				if (type == SecondaryType.Motor)
				{
					value = constraint.AngularMotorElasticity;
				}
				else if (type == SecondaryType.Range)
				{
					value = constraint.AngularRangeElasticity;
				}
				else if (type == SecondaryType.Spring)
				{
					value = constraint.AngularLockElasticity;
				}
				else
				{
					value = 0;
				}
				return true;
			}
			else if (callstring.StartsWith("torqueLimit"))
			{
				return GetDefaultValueFromAngularForceRange(constraint, callstring.Substring("torqueLimit.".Length), type, out value);
			}
			value = null;
			return false;
		}

		/// <summary>
		/// Adds "speed" to the shared parsing; "speed" becomes LinearMotorSpeed.
		/// </summary>
		private static object GetDefaultValueFromLinearMotor(Wrappers.V1.ConstraintWrapper constraint, string callstring)
		{
			if(GetDefaultValueFromLinearSecondaryConstraint(constraint, callstring, SecondaryType.Motor, out var value))
			{
				return value;
			}
			else if (callstring == "speed")
			{
				return constraint.LinearMotorSpeed;
			}
			return 0;
		}
		/// <summary>
		/// Range bounds arrive as "range.min" or "range.max" after the parent prefix, so a
		/// prismatic "range.range.min" reads LinearRangeMin.
		/// </summary>
		private static object GetDefaultValueFromLinearRange(Wrappers.V1.ConstraintWrapper constraint, string callstring)
		{
			if (GetDefaultValueFromLinearSecondaryConstraint(constraint, callstring, SecondaryType.Range, out var value))
			{
				return value;
			}
			else if (callstring == "range.min")
			{
				return constraint.LinearRangeMin;
			}
			else if (callstring == "range.max")
			{
				return constraint.LinearRangeMax;
			}
			return 0;
		}
		/// <summary>
		/// Adds "position"; a prismatic "spring.position" reads LinearLockPosition.
		/// </summary>
		private static object GetDefaultValueFromLinearSpring(Wrappers.V1.ConstraintWrapper constraint, string callstring)
		{
			if (GetDefaultValueFromLinearSecondaryConstraint(constraint, callstring, SecondaryType.Spring, out var value))
			{
				return value;
			}
			else if (callstring == "position")
			{
				return constraint.LinearLockPosition;
			}
			return 0;
		}

		/// <summary>
		/// Angular counterpart of the linear motor.
		/// </summary>
		private static object GetDefaultValueFromAngularMotor(Wrappers.V1.ConstraintWrapper constraint, string callstring)
		{
			if (GetDefaultValueFromAngularSecondaryConstraint(constraint, callstring, SecondaryType.Motor, out var value))
			{
				return value;
			}
			else if (callstring == "speed")
			{
				return constraint.AngularMotorSpeed;
			}
			return 0;
		}

		private static object GetDefaultValueFromAngularRange(Wrappers.V1.ConstraintWrapper constraint, string callstring)
		{
			if (GetDefaultValueFromAngularSecondaryConstraint(constraint, callstring, SecondaryType.Range, out var value))
			{
				return value;
			}
			else if (callstring == "range.min")
			{
				return constraint.AngularRangeMin;
			}
			else if (callstring == "range.max")
			{
				return constraint.AngularRangeMax;
			}
			return 0;
		}

		private static object GetDefaultValueFromAngularSpring(Wrappers.V1.ConstraintWrapper constraint, string callstring)
		{
			if (GetDefaultValueFromAngularSecondaryConstraint(constraint, callstring, SecondaryType.Spring, out var value))
			{
				return value;
			}
			else if (callstring == "position")
			{
				return constraint.AngularLockPosition;
			}
			return 0;
		}

		/// <summary>
		/// Hinges use the angular secondaries under "motor.", "range." and "spring.";
		/// "spring.torqueLimit.max" reads AngularLockMaxForce.
		/// </summary>
		private static object GetDefaultValueFromHinge(Wrappers.V1.ConstraintWrapper constraint, string callstring)
		{
			if (GetDefaultValueFromJoint(constraint, callstring, out var value))
			{
				return value;
			}
			else if (callstring.StartsWith("motor"))
			{
				return GetDefaultValueFromAngularMotor(constraint, callstring.Substring("motor.".Length));
			}
			else if (callstring.StartsWith("range"))
			{
				return GetDefaultValueFromAngularRange(constraint, callstring.Substring("range.".Length));
			}
			else if (callstring.StartsWith("spring"))
			{
				return GetDefaultValueFromAngularSpring(constraint, callstring.Substring("spring.".Length));
			}
			return 0;
		}
		/// <summary>
		/// Prismatic joints use the linear secondaries under the same prefixes, with force limits
		/// under "forceLimit".
		/// </summary>
		private static object GetDefaultValueFromPrismatic(Wrappers.V1.ConstraintWrapper constraint, string callstring)
		{
			if (GetDefaultValueFromJoint(constraint, callstring, out var value))
			{
				return value;
			}
			else if (callstring.StartsWith("motor"))
			{
				return GetDefaultValueFromLinearMotor(constraint, callstring.Substring("motor.".Length));
			}
			else if (callstring.StartsWith("range"))
			{
				return GetDefaultValueFromLinearRange(constraint, callstring.Substring("range.".Length));
			}
			else if (callstring.StartsWith("spring"))
			{
				return GetDefaultValueFromLinearSpring(constraint, callstring.Substring("spring.".Length));
			}
			return 0;
		}
		/// <summary>
		/// Cylindrical joints name the axis in the prefix: "motorAngular.speed" reads
		/// AngularMotorSpeed and "rangeLinear.range.max" reads LinearRangeMax.
		/// </summary>
		private static object GetDefaultValueFromCylindrical(Wrappers.V1.ConstraintWrapper constraint, string callstring)
		{
			if (GetDefaultValueFromJoint(constraint, callstring, out var value))
			{
				return value;
			}
			else if (callstring.StartsWith("motorLinear"))
			{
				return GetDefaultValueFromLinearMotor(constraint, callstring.Substring("motorLinear.".Length));
			}
			else if (callstring.StartsWith("rangeLinear"))
			{
				return GetDefaultValueFromLinearRange(constraint, callstring.Substring("rangeLinear.".Length));
			}
			else if (callstring.StartsWith("springLinear"))
			{
				return GetDefaultValueFromLinearSpring(constraint, callstring.Substring("springLinear.".Length));
			}
			else if (callstring.StartsWith("motorAngular"))
			{
				return GetDefaultValueFromAngularMotor(constraint, callstring.Substring("motorAngular.".Length));
			}
			else if (callstring.StartsWith("rangeAngular"))
			{
				return GetDefaultValueFromAngularRange(constraint, callstring.Substring("rangeAngular.".Length));
			}
			else if (callstring.StartsWith("springAngular"))
			{
				return GetDefaultValueFromAngularSpring(constraint, callstring.Substring("springAngular.".Length));
			}
			return 0;
		}

		/// <summary>
		/// Ball joints support only the common joint call strings.
		/// </summary>
		private static object GetDefaultValueFromBall(Wrappers.V1.ConstraintWrapper constraint, string callstring)
		{
			if(GetDefaultValueFromJoint(constraint, callstring, out var value))
			{
				return value;
			}
			return 0;
		}

		/// <summary>
		/// Lock joints support only the common joint call strings.
		/// </summary>
		private static object GetDefaultValueFromLock(Wrappers.V1.ConstraintWrapper constraint, string callstring)
		{
			if (GetDefaultValueFromJoint(constraint, callstring, out var value))
			{
				return value;
			}
			return 0;
		}

		/// <summary>
		/// Exact "elasticity" and "compliance" are checked before the joint parser, so the bare
		/// forms read the Z translation value, while dotted forms go through the joint parser.
		/// </summary>
		private static object GetDefaultValueFromDistance(Wrappers.V1.ConstraintWrapper constraint, string callstring)
		{
			if(callstring == "elasticity")
			{
				return constraint.LockElasticityZTranslation;
			}
			else if(callstring == "compliance")
            {
				return 1 / constraint.LockElasticityZTranslation;
            }
			else
			if (GetDefaultValueFromJoint(constraint, callstring, out var value))
			{
				return value;
			}
			else if (callstring == "damping")
			{
				// Angular and translational damping should be the same. We use the ztranslation here.
				return constraint.LockDampingZTranslation;
			}
			return 0;
		}

		/// <summary>
		/// Dispatches on the joint type. A null wrapper or an unlisted type returns 0.
		/// </summary>
		private static object GetDefaultValueFromConstraint(Wrappers.V1.ConstraintWrapper constraint, string callstring)
		{
			if (constraint != null)
			{
				if (constraint.CType == Wrappers.V1.ConstraintWrapper.ConstraintType.HINGE)
				{
					return GetDefaultValueFromHinge(constraint, callstring);
				}
				else if (constraint.CType == Wrappers.V1.ConstraintWrapper.ConstraintType.PRISMATIC)
				{
					return GetDefaultValueFromPrismatic(constraint, callstring);
				}
				else if (constraint.CType == Wrappers.V1.ConstraintWrapper.ConstraintType.CYLINDRICAL)
				{
					return GetDefaultValueFromCylindrical(constraint, callstring);
				}
				else if (constraint.CType == Wrappers.V1.ConstraintWrapper.ConstraintType.BALL)
				{
					return GetDefaultValueFromBall(constraint, callstring);
				}
				else if (constraint.CType == Wrappers.V1.ConstraintWrapper.ConstraintType.LOCK)
				{
					return GetDefaultValueFromLock(constraint, callstring);
				}
				else if (constraint.CType == Wrappers.V1.ConstraintWrapper.ConstraintType.DISTANCE)
				{
					return GetDefaultValueFromDistance(constraint, callstring);
				}
			}
			return 0;
		}
		/// <summary>
		/// "iterations" is a constant 10, "frequency" reads the wrapper's frequency, and
		/// "gravity.&lt;component&gt;" reads the gravity vector.
		/// </summary>
		private static object GetDefaultValueFromSimulation(Wrappers.V1.SimulationWrapper sim, string callstring)
		{
			switch (callstring)
			{
				case "iterations":
					return 10;
				case var s when callstring == "frequency" || callstring == "timeStep":
					return sim.Frequency;
				case var s when callstring.StartsWith("gravity"):
					return GetDefaultValueFromVector(sim.Gravity, callstring.Substring("gravity.".Length));
			}
			return 0;
		}
		/// <summary>
		/// Entry point keyed on the object's type. Rigid bodies load the document's dynamics
		/// objects for the hierarchy check. Other object types return 0.
		/// </summary>
		public static object GetDefaultValue(SpaceClaim.Api.V251.ICustomObject obj, string callstring)
		{
			if (obj.Type == SpaceClaim.Api.V251.CustomWrapper<Wrappers.V1.RigidBodyWrapper>.Type)
			{
				// DynamicsObjects is loaded from the document on every call for this lookup.
				DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(obj.Document);
				return GetDefaultValueFromRigidBody(Wrappers.V1.DynamicsCustomWrapper<Wrappers.V1.RigidBodyWrapper>.TryGetWrapper(obj, false), dos, callstring);
			}
			else if (obj.Type == SpaceClaim.Api.V251.CustomWrapper<Wrappers.V1.ConstraintWrapper>.Type)
			{
				return GetDefaultValueFromConstraint(Wrappers.V1.DynamicsCustomWrapper<Wrappers.V1.ConstraintWrapper>.TryGetWrapper(obj, false), callstring);
			}
			else if (obj.Type == SpaceClaim.Api.V251.CustomWrapper<Wrappers.V1.SimulationWrapper>.Type)
			{
				return GetDefaultValueFromSimulation(Wrappers.V1.DynamicsCustomWrapper<Wrappers.V1.SimulationWrapper>.TryGetWrapper(obj, false), callstring);
			}
			return 0;
		}

		public static object GetDefaultValue(Wrappers.V1.IExcelVariable var)
		{
			return GetDefaultValue(var.Object, var.CallString);
		}

		/// <summary>
		/// Looks up the unit in the function tree. An unknown call string gives an empty string.
		/// </summary>
		public static string GetUnitString(string callstring)
		{
			var funcUnit = FunctionTree.GetFunctionUnitFromCallString(callstring);
			if (funcUnit == null)
				return "";
			return funcUnit.UnitString;
		}

		/// <summary>
		/// Prefixes the call string with the agx name of the object's type, as in
		/// "&lt;type&gt;.&lt;callstring&gt;".
		/// </summary>
		public static string GetUnitString(SpaceClaim.Api.V251.ICustomObject obj, string callstring)
		{
			return GetUnitString(obj.AgXNameFromType() + "." + callstring);
		}

		public static string GetUnitString(Wrappers.V1.IExcelVariable var)
		{
			return GetUnitString(var.Object, var.CallString);
		}
	}
}
