/*
 * Exports a recorded simulation to a .bip animation by replaying the simulation journal through an
 * agxIO.KeyshotExporter and attaching the tessellated, visible geometry of the journaled rigid
 * bodies as meshes. Each geometry gets a RenderMaterial, either parsed from an attached KeyShot
 * material or built from the body's drawing colour, and an id derived from that material's
 * properties. A texture atlas step regenerates the texture coordinates, and the material's texture
 * transform then rotates, scales and offsets them. Each mesh is added under the matrix of its sub
 * rigid body's placement chain.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows.Media.Media3D;

using agx;
using agxCollide;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Modeler;
using SpaceClaim.Api.V251.Geometry;

using SelsaTo.Wrappers.V1;

namespace SelsaTo {
    public class BipExporter {

        /// <summary>
        /// Rotation, scale and offset copied from a texture or KeyShot material;
        /// transformTextureCoordinate applies them in that order.
        /// </summary>
        public class TextureTransform {
            public double textureAngle;
            public double textureOffsetU;
            public double textureOffsetV;
            public double textureScaleU;
            public double textureScaleV;
        }

        /// <summary>
        /// Returns 1024 / scale in two steps: scale 64 gives 64 / 32 = 2, then 32 / 2 = 16. A zero
        /// scale is returned unchanged, so the scaled coordinate becomes 0 and only the offset
        /// remains.
        /// </summary>
        static private double CorrectScale(double scale) {
            double scaleIntern = scale;
            if (System.Math.Abs(scale) > 0)
            {
                scaleIntern = scale / 32.0;
                scaleIntern = 32.0 / scaleIntern;
            }
            return scaleIntern;

        }
        /// <summary>
        /// Rotates the coordinate by textureAngle in radians, multiplies each axis by its corrected
        /// scale, then adds the offset. With angle 0, scaleU 32 and offsetU 0.5, u = 0.1 becomes
        /// 0.1 * 32 + 0.5 = 3.7.
        /// </summary>
        public static void transformTextureCoordinate(agx.Vec2 coord, TextureTransform tm,
            out double coordX, out double coordY)
        {
            double cx = coord.x;
            double cy = coord.y;
            cx = coord.x * System.Math.Cos(tm.textureAngle) - coord.y * System.Math.Sin(tm.textureAngle);
            cy = coord.x * System.Math.Sin(tm.textureAngle) + coord.y * System.Math.Cos(tm.textureAngle);

            cx = cx * CorrectScale(tm.textureScaleU);
            cy = cy * CorrectScale(tm.textureScaleV);

            cx += tm.textureOffsetU;
            cy += tm.textureOffsetV;
            coordX = cx;
            coordY = cy;
        }



        /// <summary>
        /// Builds the material for one mesh. The texture transform comes from the texture material,
        /// a KeyShot material replaces it when both are present, and tm stays null when neither
        /// exists. Only a successfully parsed KeyShot material keeps its own colours; every other
        /// case gets the body or layer colour (or the fixed default) as diffuse, 30 % of it as
        /// ambient and a fixed specular. Name, texture file name and id are set last.
        /// </summary>
        public static RenderMaterial GetRenderMaterial(GeometryWrapper geometryWrapper, DesignBodyMesh dBodyMesh, out TextureTransform tm) {
            var diffuseColor = new agx.Vec4f(0.5607843f, 0.6862745f, 0.5607843f, 1);
            // The body's own colour wins; the layer colour is used only when the body has none,
            // and the result may still be null.
            var drawingColor = dBodyMesh.GetColor() ?? dBodyMesh.Layer.GetColor();
            var matName = "MomentumMaterial";
            var keyShotMaterial = dBodyMesh.KeyShotSurfaceMaterial;
            RenderMaterial rm = null;
            string texRelPath = "";
            tm = null;

            var textureMaterial = dBodyMesh.TextureSurfaceMaterial;
            if (textureMaterial != null) {
                tm = new TextureTransform();
                texRelPath = textureMaterial.FileName;
                tm.textureAngle = textureMaterial.TextureAngle;
                tm.textureOffsetU = textureMaterial.TextureOffsetU;
                tm.textureOffsetV = textureMaterial.TextureOffsetV;
                tm.textureScaleU = textureMaterial.TextureScaleU;
                tm.textureScaleV = textureMaterial.TextureScaleV;
            }

            //Check if Bip file should be treated as a Keyshot material.
            bool keyshotMat = false;
            if (keyShotMaterial != null) {
                var filename = keyShotMaterial.Bip;
                tm = new TextureTransform();
                tm.textureAngle = keyShotMaterial.TextureAngle;
                tm.textureOffsetU = keyShotMaterial.TextureOffsetU;
                tm.textureOffsetV = keyShotMaterial.TextureOffsetV;
                tm.textureScaleU = keyShotMaterial.TextureScaleU;
                tm.textureScaleV = keyShotMaterial.TextureScaleV;

                // When parsing fails a blank material is used, but a non-empty .bip file name is
                // still stored as its specification.
                rm = agxIO.KeyshotExporter.parseKeyshotMaterial(filename);
                if (rm != null)
                {
                    keyshotMat = true;
                }
                if (rm == null)
                {
                    rm = new RenderMaterial();
                }
                if (filename.Count() > 0)
                {
                    rm.setMaterialSpecification(filename);
                }

            }


            if (!keyshotMat && drawingColor != null) {
                // Byte channels are scaled to 0..1, e.g. R 255 becomes 1.0 and A 128 about 0.5.
                diffuseColor.x = drawingColor.Value.R / 255.0f;
                diffuseColor.y = drawingColor.Value.G / 255.0f;
                diffuseColor.z = drawingColor.Value.B / 255.0f;
                diffuseColor.w = drawingColor.Value.A / 255.0f;
            }
            //If not Bip file then it should be a default MomentumRender material.
            if (!keyshotMat)
            {
                if (rm == null)
                {
                    rm = new RenderMaterial();
                }

                rm.setDiffuseColor(diffuseColor);
                float ambient = 0.3f;
                // Ambient is the diffuse RGB times 0.3 with alpha kept, e.g. diffuse R 0.5 gives
                // ambient R 0.15.
                var ambientColor = new agx.Vec4f(diffuseColor[0] * ambient, diffuseColor[1] * ambient, diffuseColor[2] * ambient, diffuseColor[3]);
                rm.setAmbientColor(ambientColor);
                // Transparency is the inverse of alpha: an opaque colour (w = 1) gives 0.
                rm.setTransparency((float)(1.0f - diffuseColor.w));
                rm.setSpecularColor(new agx.Vec4f(0.9f, 0.9f, 0.9f, 1.0f));
            }

            if (rm != null)
            {
                rm.setName(matName);
                // Only the file-name part of the texture path is stored; its directory is dropped.
                texRelPath = Path.GetFileName(texRelPath);
                rm.setTexturePath(texRelPath);
            }

            var uuid = GenerateUuid(rm);

            if (rm != null) rm.setUuid(uuid);
            return rm;

        }

        /// <summary>
        /// Derives the material id from one string that joins the material specification, the
        /// diffuse, specular, ambient and emissive colours, transparency, shininess and the texture
        /// paths for texture modes 0 through 4. A null material uses the string "0".
        /// </summary>
        static private agx.Uuid GenerateUuid(RenderMaterial rm)
        {
            string s = "0";
            if (rm != null)
            {
                s = rm.getMaterialSpecification() + SpaceClaimUtils.ToColor(rm.getDiffuseColor()).ToString()
                       + SpaceClaimUtils.ToColor(rm.getSpecularColor()).ToString()
                       + SpaceClaimUtils.ToColor(rm.getAmbientColor()).ToString()
                       + SpaceClaimUtils.ToColor(rm.getEmissiveColor()).ToString()
                       + rm.getTransparency().ToString() + rm.getShininess().ToString();
                for (int i = 0; i < 5; i++)
                {
                    s += rm.getTexturePath((agxCollide.RenderMaterial.TextureMode)i);
                }
            }
            return agx.Uuid.generateFromString(s);
        }

        /// <summary>
        /// Returns true only when at least one mesh was added. It warns the user and returns false
        /// when no simulation is active, the journal cannot be connected, the journal has no bodies
        /// or the output file cannot be opened. Bodies without a simulation custom object or a
        /// buffered wrapper are skipped.
        /// </summary>
        public bool SaveFile(string path, DynamicsObjects dos) {
            Logger.Info(null, "Exporting to BIP: {0}", path);
            bool exported = false;
            SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
            if (simulationController == null)
            {
                var msg = Properties.Resources.NoSimulationAvailableWhileExportingText;
                Logger.WarnUser(simulationController, msg);
                return false;
            }
            var exporter = new agxIO.KeyshotExporter();
            // The time multiplier is the inverse of the render realtime factor, e.g. a factor of 2
            // gives 0.5.
            exporter.setTimeMultiplier(1 / Extensibility.Render.RenderOptions.RealtimeFactor);
            bool success = exporter.connectToJournal( simulationController.JournalPath
                                                    , simulationController.SimulationData.SimulationController.getCurrentSessionName());
            if (!success)
            {
                var msg = string.Format(Properties.Resources.NoSimulationDataAvailableWhileExportingText, path);
                Logger.WarnUser(simulationController, msg);
                return false;
            }
            if (exporter.getNumBodies() == 0u)
            {
                var msg = Properties.Resources.NoSimulationDataAvailableWhileExportingText;
                Logger.WarnUser(simulationController, msg);
                return false;
            }
            // Defaults, maybe ask in the future
            UInt32 width = 1280;
            UInt32 height = 720;
            UInt32 fps = 30;

            var window = SpaceClaim.Api.V251.Window.ActiveWindow;
            // Output images are fixed at 1280 x 720 pixels at 30 frames per second.
            exporter.setImage(width, height);
            exporter.setFps(fps);

            if (!exporter.open(path))
            {
                var msg = string.Format(Properties.Resources.CouldNotSaveToMessage, path);
                Logger.WarnUser(simulationController, msg);
                return false;
            }


            var simulationData = simulationController.SimulationData;
            // The tracker counts one step per journaled body; bodies skipped by the continue
            // statements below do not advance it.
            using (var progressTracker = SharedProgressTracker.Create(simulationController.Document, Properties.Resources.RetesselateMessage, (int)exporter.getNumBodies()))
            {
                // Append the vertices and triangles of each DesignBodyMesh transformed with the placement chain as SubRigidBodies.
                for (uint ibody = 0; ibody < exporter.getNumBodies(); ibody++)
                {
                    agx.RigidBody body = exporter.getBody(ibody);
                    var co_rigidBody = simulationData.GetRigidBodyCustomObject(body);
                    if (co_rigidBody == null)
                        continue;

                    RigidBodyWrapper rigidBodyWrapper = dos.GetBufferedRigidBodyWrapper(co_rigidBody.Master);
                    if (rigidBodyWrapper == null)
                        continue; // Shouldn't happen, but in the middle of dragging rigid bodies it seems to sometimes...

                    foreach (var subRigidBodyWrapper in rigidBodyWrapper.SubRigidBodyWrappers)
                    {
                        foreach (var geometryWrapper in StructureUtils.GetGeometriesFromSubRigidBody(subRigidBodyWrapper.Subject, dos.DesignBodyMeshesToGeoms))
                        {
                            var dBodyMesh = geometryWrapper.DesignBodyMesh;
                            if (dBodyMesh == null || !dBodyMesh.IsVisible())
                                continue;

                            // Meshes use the export tessellation settings; a null mesh adds
                            // nothing for this geometry.
                            var mesh = dBodyMesh.GetShapeAsMesh(TessellationSettings.ExportSettings);
                            if (mesh != null)
                            {

                                TextureTransform tm = null;
                                var shaderMaterial = GetRenderMaterial(geometryWrapper, dBodyMesh, out tm);

                                var verticesCache = new agx.Vec3Vector();
                                var indicesCache = new agx.UInt32Vector();
                                var normalsCache = new agx.Vec3Vector();
                                var texturesCache = new agx.Vec2Vector();
                                // The atlas step fills fresh vertex, normal, index and texture
                                // buffers; a failure only warns, and the buffers are still passed
                                // to the exporter.
                                var texturesProcessed = agxUtil.TextureAtlasGenerator.process(mesh.Vertices, mesh.Normals, mesh.TriangleIndices, mesh.TextureCoordinates, verticesCache, normalsCache, indicesCache, texturesCache);
                                if (!texturesProcessed)
                                {
                                    Logger.WarnUser(simulationController, "An error occured during recompute of the TextureCoordinates");
                                }
                                {
                                    int texIdx = 0;
                                    // A coordinate is transformed only when the material has a
                                    // texture transform, and it is written back at the index it
                                    // was read from.
                                    foreach (var coord in texturesCache)
                                    {
                                        double x = coord.x;
                                        double y = coord.y;
                                        if (tm != null)
                                        {
                                            transformTextureCoordinate(coord, tm, out x, out y);
                                        }

                                        agx.Vec2 newCoord = coord;
                                        newCoord.x = x;
                                        newCoord.y = y;
                                        texturesCache[texIdx++] = newCoord;

                                    }
                                }
                                // When the placement chain cannot be converted, the geometry is
                                // reported as a warning on its design body and is not exported.
                                var matrix = ConversionUtils.ConvertMatrix(subRigidBodyWrapper.PlacementChain, out bool isValid);
                                if (isValid) // Mirrored geometry shall be ignored since their normals are not match topology...
                                {
                                    exporter.addMesh(body, verticesCache, indicesCache, normalsCache, texturesCache, matrix, shaderMaterial);
                                    exported = true;
                                }
                                else
                                {
                                    SpaceClaimUtils.ReportDocObj(simulationController, dBodyMesh, StatusMessageType.Warning, Properties.Resources.CouldNotSaveMessage + " " + Properties.Resources.MirroredObjectMessage, geometryWrapper.Name);
                                }
                            }
                        }
                    }

                    progressTracker.Progress++;
                }
            }
            // Adding no mesh at all, e.g. when every geometry is invisible or mirrored, counts as
            // a failed export.
            if (!exported)
            {
                var msg = Properties.Resources.NoSimulationDataAvailableWhileExportingText;
                Logger.WarnUser(simulationController, msg);
                return false;
            }

            return true;
        }
    }

}
