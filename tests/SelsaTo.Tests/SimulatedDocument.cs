using System;
using System.Collections.Generic;
using System.Linq;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;

namespace SelsaTo.Tests
{
    /// <summary>
    /// Plays the host and the structure synchronisation for the tests: a document of unit-box components, each
    /// simulated as its own rigid body (sub rigid body and geometry), with a window on it; and the add-in's
    /// commands registered with the host once per test run.
    /// </summary>
    public static class SimulatedDocument
    {
        /// <summary>
        /// The base of test classes that open windows: each test closes them again, so no other test sees an
        /// active window (the option boxes read the active document's units).
        /// </summary>
        public abstract class WindowTests : IDisposable
        {
            public void Dispose()
            {
                foreach (Window window in Window.AllWindows.ToList())
                {
                    window.Close();
                }
            }
        }

        private static readonly Dictionary<Type, Command> s_commands = new Dictionary<Type, Command>();

        /// <summary>A document with one box component per count, 2 apart along X, and the active window on it.</summary>
        public static Document Create(int boxes)
        {
            Document document = Document.Create();
            for (int i = 0; i < boxes; i++)
            {
                Part template = Part.Create(document, "Block" + i);
                DesignBody.Create(template, "Solid", Body.CreateBox(Frame.Create(Point.Create(2 * i, 0, 0), Direction.DirX, Direction.DirY), 1, 1, 1));
                Simulate(document, Component.Create(document.MainPart, template));
            }
            Window.Create(document);
            return document;
        }

        /// <summary>Gives the component a sub rigid body, its geometries and a rigid body of its own.</summary>
        public static RigidBodyWrapper Simulate(Document document, IComponent component)
        {
            SubRigidBodyWrapper subRigidBody = SubRigidBodyWrapper.Create(document.MainPart, component);
            foreach (DesignBodyMesh mesh in component.BodyMeshes())
            {
                GeometryWrapper.Create(document.MainPart, mesh);
            }
            RigidBodyWrapper rigidBody = RigidBodyWrapper.Create(document.MainPart);
            rigidBody.AddSubRigidBody(subRigidBody.Subject, document.LoadDynamicsObjects());
            return rigidBody;
        }

        /// <summary>The command of the capsule, registered with the host the first time it is asked for.</summary>
        public static Command Command<T>() where T : CommandCapsule, new()
        {
            lock (s_commands)
            {
                if (!s_commands.TryGetValue(typeof(T), out Command command))
                {
                    var capsule = new T();
                    capsule.Initialize();
                    command = s_commands[typeof(T)] = capsule.Command;
                }
                return command;
            }
        }
    }
}
