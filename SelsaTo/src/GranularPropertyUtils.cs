/*
 * Unit conversions for granular emitters, plus a few helpers around emitter and particle-system
 * wrappers. Particle volume is 4/3·π·r³, and the rate conversions multiply or divide a particle
 * count by density times that volume, with ×3600/1000 turning mass per second into the hourly ton
 * figure. The two obsolete methods apply a conversion and its inverse back to back, so changing
 * density or radius keeps the mass flow while changing the particle rate. TryParseNoCommand is the
 * shared number parser, also used when setting flow velocities.
 */
using System;
using System.Linq;
using SpaceClaim.Api.V251;
using SelsaTo.Wrappers.V1;

namespace SelsaTo
{
    internal class GranularPropertyUtils
    {

        public static string GetFlowVelocity(EmitterWrapper wrapper, int index)
        {
            return wrapper.EmitterFlowVelocity.ElementAt(index).ToString();
        }

        /// <summary>
        /// Parses first, so an invalid string leaves the velocities untouched and returns false.
        /// The modified list is assigned back to the property so the wrapper's setter runs.
        /// </summary>
        public static bool SetFlowVelocity(EmitterWrapper wrapper, int index, string value)
        {
            double result = 0;
            if (!TryParseNoCommand(value, out result))
            {
                return false;
            }
            var vels = wrapper.EmitterFlowVelocity;
            vels[index] = result;
            wrapper.EmitterFlowVelocity = vels;
            return true;
        }

        public static double CalculateParticleVolume(double radius)
        {
            // Sphere volume; radius 0.01 gives about 4.19e-6.
            return Math.PI * (4.0/3.0) * Math.Pow(radius, 3.0);
        }
            
        public static double ConvertParticleSecondToTonHour(double particleDensity, double particleradius, double particleSeconds)
        {
            // Particles per second times mass per particle gives mass per second, then ×3600/1000
            // gives the hourly figure. Density 2000, radius 0.01 and 100 particles per second give
            // 100 × 2000 × 4.19e-6 ≈ 0.838 per second, times 3.6 ≈ 3.02.
            return particleSeconds * particleDensity * CalculateParticleVolume(particleradius) * 3600.0 / 1000.0;
        }

        public static double ConvertParticleSecondToKgSecond(double particleDensity,
            double particleradius, double particleSeconds)
        {
            return particleSeconds * particleDensity * CalculateParticleVolume(particleradius);
        }


        public static double ConvertMassHourToParticleSecond(double particleDensity, double particleradius, double tonHour)
        {
            // Inverse of ConvertParticleSecondToTonHour: with the same density and radius, 3.02
            // gives back about 100 particles per second. A zero density or radius divides by zero
            // and yields infinity or NaN rather than throwing.
            return tonHour * 1000.0 / (particleDensity * CalculateParticleVolume(particleradius) * 3600.0);
        }

        public static double ConvertMassKgSToParticles(double particleDensity, double particleradius, double kg)
		{
            // Number of particles of the given size that make up kg; zero density or radius gives
            // infinity or NaN.
            return kg / (particleDensity * CalculateParticleVolume(particleradius));
        }

        [Obsolete("This function is not relevant anymore since internal emitter rate is switched to kg/s from p/s")]
        public static void UpdateParticleSystemDensityAndSynchWithEmittersFlow(ParticleSystemWrapper psw, double newDensity)
        {
            var dos = StructureUtils.LoadDynamicsObjects(psw.Subject.Document);
            foreach (var emitter in dos.DesignBodyMeshesToEmitters.Values)
            {
                /*
                 * We need to recalculate the emitter emission, we have changed the density of the particles so suddenly the same emitter emission
                 * will give more particles.
                 */
                var tonsHour = ConvertParticleSecondToTonHour(MaterialManager.TryGetGranularDensity(new Material(psw.Material)), psw.ParticleRadius, emitter.EmitterRate); // Current tonsHour flow.
                // Because the current rate is converted at the old density and back at the new
                // one, the mass flow is kept: doubling the density halves the particle rate.
                var newEmissionRate = ConvertMassHourToParticleSecond(newDensity, psw.ParticleRadius, tonsHour); // How much we need to emit to retain tonsHour.
                emitter.EmitterRate = newEmissionRate;
            }
            // The material's density changes only after the loop, because the loop reads the old
            // density from the material.
            if (psw.Material != null)
            {
                psw.Material.Density = newDensity;
            }
        }

        [Obsolete("This function is not relevant anymore since internal emitter rate is switched to kg/s from p/s")]
        public static void UpdateParticleSystemRadiusAndSynchWithEmittersFlow(ParticleSystemWrapper psw, double newRadius)
        {
            var dos = StructureUtils.LoadDynamicsObjects(psw.Subject.Document);
            foreach (var emitter in dos.DesignBodyMeshesToEmitters.Values)
            {
                /*
                 * We need to recalculate the emitter emission, we have changed the radius of the particles so suddenly the same emitter emission
                 * will give more particles.
                 */
                var density = MaterialManager.TryGetGranularDensity(new Material(psw.Material));
                var tonsHour = ConvertParticleSecondToTonHour(density, psw.ParticleRadius, emitter.EmitterRate); // Current tonsHour flow.
                // Same density both ways, so only the radius changes the rate: doubling the radius
                // multiplies the particle volume by 8 and divides the rate by 8.
                var newEmissionRate = ConvertMassHourToParticleSecond(density, newRadius, tonsHour); // How much we need to emit to retain tonsHour.
                emitter.EmitterRate = newEmissionRate;
            }
            // Set last, since the loop reads the old radius from the wrapper.
            psw.ParticleRadius = newRadius;
        }

        /// <summary>
        /// Returns null for null, non-custom or deleted objects; otherwise wraps the custom
        /// object's master.
        /// </summary>
        public static ParticleSystemWrapper TryGetParticleSystem(IDocObject obj)
        {
            if (obj != null)
            {
                if (obj is ICustomObject custObj && !custObj.IsDeleted)
                {
                    return CustomWrapper<ParticleSystemWrapper>.GetWrapper(custObj.Master);
                }
            }
            return null;
        }

        /// <summary>
        /// Accepts the exact lowercase strings inf and -inf as infinities; anything else goes to
        /// Double.TryParse with the current culture, so 1,5 or 1.5 is accepted depending on the
        /// locale. On failure, result is 0 and false is returned.
        /// </summary>
        public static bool TryParseNoCommand(string value, out double result)
        {
            result = 0;
            if (value == "inf")
            {
                result = Double.PositiveInfinity;
            }
            else if (value == "-inf")
            {
                result = Double.NegativeInfinity;
            }
            else if (!Double.TryParse(value, out result))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Delegates to the distribution matching the emitter mode; a missing distribution or
        /// another mode gives 0.
        /// </summary>
        public static double GetAverageNumberOfBodiesFromMass(EmitterWrapper emitter, double massKg)
        {
            if (emitter.Mode == EmitterWrapper.EmitterMode.RIGID_BODIES && emitter.BodyDistribution != null)
            {
                return emitter.BodyDistribution.GetAverageNumberOfBodiesFromMass(massKg);
            }
            else if (emitter.Mode == EmitterWrapper.EmitterMode.PARTICLE && emitter.ParticleDistribution != null)
            {
                return emitter.ParticleDistribution.GetAverageNumberOfBodiesFromMass(massKg);
            }
            return 0;
        }
    }
}
