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
            AddBoxes(document, boxes, 2, "Block");
            Window.Create(document);
            return document;
        }

        /// <summary>Adds unit-box components, the given spacing apart along X, each simulated as its own rigid body.</summary>
        public static RigidBodyWrapper[] AddBoxes(Document document, int count, double spacing = 3, string name = "Box")
        {
            var rigidBodies = new RigidBodyWrapper[count];
            for (int i = 0; i < count; i++)
            {
                Body box = Body.CreateBox(Frame.Create(Point.Create(spacing * i, 0, 0), Direction.DirX, Direction.DirY), 1, 1, 1);
                rigidBodies[i] = Simulate(document, AddComponent(document, name + i, box));
            }
            return rigidBodies;
        }

        /// <summary>A component of the main part holding one solid, as the user makes it.</summary>
        public static Component AddComponent(Document document, string name, Body body)
        {
            Part template = Part.Create(document, name);
            DesignBody.Create(template, name, body);
            return Component.Create(document.MainPart, template);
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
