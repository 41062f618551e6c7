using System;
using System.Linq;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;

using agx;
using SelsaTo.Properties;

using Point = SpaceClaim.Api.V251.Geometry.Point;
using Vector = SpaceClaim.Api.V251.Geometry.Vector;
using Matrix = SpaceClaim.Api.V251.Geometry.Matrix;
using Frame = SpaceClaim.Api.V251.Geometry.Frame;
using Line = SpaceClaim.Api.V251.Geometry.Line;
using Direction = SpaceClaim.Api.V251.Geometry.Direction;

namespace SelsaTo
{
	/// <summary>
	/// Contains functionality to convert between ScriptAPI's and AGX's
	/// geometry math classes.
	/// </summary>
	static class ConversionUtils
	{
		#region CONVERSION
		public static double[] GetEulerAngles( Matrix rotation, out bool success )
		{
			var fromMatrix = ConvertMatrix( rotation, out success );
			var quat = fromMatrix.getRotate();
			var eulerAngles = new EulerAngles( quat, EulerConvention.XYZ_S );
			return new double[] { eulerAngles.x, eulerAngles.y, eulerAngles.z };
		}

		/// <summary>
		/// Parse text string for duration to value in seconds.
		/// Assumes the format is (number)(space)(second/frame-format)
		/// e.g. 5.0 s or 200 frames
		/// </summary>
		public static double parseDuration( string text, double timeStep )
		{
			// Only a single space separates number and unit; "5  s" splits into three parts and
			// matches neither branch, so the result is 0.
			var split = text.Split( ' ' );
			double seconds = 0;
			double value = 0;

			if( split.Length > 0 )
			{
				bool success = Double.TryParse( split[ 0 ], out value );
				// Zero, negative, infinite and unparsable numbers all give 0, so 0 doubles as the
				// failure value for callers.
				if( !success || ( success && ( value <= 0 || Double.IsInfinity( value ) ) ) )
					return 0;
			}

			// An unknown unit such as "min" leaves seconds at 0 rather than falling back to the
			// bare number.
			if( split.Length == 2 )
			{
				var snd = split[ 1 ].ToLower();
				if( snd == "s" || snd == "second" || snd == "seconds" )
				{
					seconds = value;
				}
				else if( snd == "ms" )
				{
					seconds = value * 0.001;
				}
				else if( snd == "frame" || snd == "frames" || snd == "#" )
				{
					// Frames must be a whole non-negative count; "2.5 frames" fails the uint parse
					// and returns 0. Example: 200 frames at a 0.01 step gives 2 seconds.
					uint intVal;
					if( uint.TryParse( split[ 0 ], out intVal ) )
						seconds = ( intVal ) * timeStep;
				}
			}
			else if( split.Length == 1 )
			{
				seconds = value;
			}

			return seconds;
		}

		/// <summary>
		/// Parse text string for frequency (both number and "1/second" formats).
		/// Uses the frequency (time step) format as time step format since they
		/// are identical.
		/// </summary>
		public static double parseFrequency( string text )
		{
			if( text.Split( ' ' ).Length == 1 )
				text += " hz"; // "Ambiguous" format, defaulting to hertz

			// An unparsable, zero or negative value makes parseTimeStep return 0, so 1/0 is
			// infinity and the caller gets 0.
			var freq = 1.0 / parseTimeStep( text );
			if( double.IsInfinity( freq ) )
				return 0;
			return freq;
		}

		/// <summary>
		/// Parse text string for time step (both "y second" and "y hz" formats).
		/// Assumes the format is (number)(space)(frequency/time format)
		/// e.g. 0.1 s, 100 ms, 10 hz or 0.1
		/// </summary>
		public static double parseTimeStep( string text )
		{
			double timeStep = 0;

			var split = text.Split( ' ' );
			double value = 0;

			if( split.Length > 0 )
			{
				bool success = Double.TryParse( split[ 0 ], out value );
				// Same guard as parseDuration, so 0 means invalid input, and parseFrequency relies
				// on that.
				if( !success || ( success && ( value <= 0 || Double.IsInfinity( value ) ) ) )
					return 0;
			}

			if( split.Length == 2 )
			{
				var snd = split[ 1 ].ToLower();
				if( snd == "s" || snd == "second" || snd == "seconds" )
				{
					timeStep = value;
				}
				else if( snd == "ms" )
				{
					timeStep = value / 1000.0;
				}
				else if( snd == "hz" || snd == "hzs" || snd == "hertz" )
				{
					// Hertz is inverted into a period; 10 hz gives a 0.1 s step.
					timeStep = 1.0 / value;
				}
			}
			else if( split.Length == 1 )
			{
				timeStep = value; // No unit == seconds, assume that's the user intention.
			}

			return timeStep;
		}

		public static Point Add( Point a, Point b )
		{
			return Point.Create( a.X + b.X, a.Y + b.Y, a.Z + b.Z );
		}
		public static Point Mult( Point a, double factor )
		{
			return Point.Create( a.X * factor, a.Y * factor, a.Z * factor );
		}

		/// <summary>
		/// Remove scale from ScriptAPI matrix. Momentum does not currently
		/// support scale. If a matrix has scale which is extremely small, AGX
		/// won't consider it a rigid transformation. This function can be
		/// called before the ConvertMatrix functions to make sure matrices are
		/// accepted.
		/// 
		/// <para>Will remove the shear as well since there is no convenient
		/// decomposition from ScriptAPI.Matrix. Due to this,
		/// this function can't be used to remove scale on matrices with shear
		/// that are accepted as rigid transformations.</para>
		/// </summary>
		/// <returns>Input matrix with scale removed.</returns>
		public static Matrix RemoveSmallScaleFromMatrix( Matrix matrix )
		{
			// The rotation and translation are rebuilt only when the API reports no scale while
			// Scale is not exactly 1, which is the tiny-scale case; any shear is dropped along
			// with it.
			if( matrix.HasScale == false && matrix.Scale != 1.0 )
			{
				return Matrix.CreateTranslation( matrix.Translation ) * matrix.Rotation;
			}
			return matrix;
		}

		/// <summary>
		/// Convert a spaceclaim matrix to a matrix accepted by AGX.
		/// </summary>
		/// <param name="scMatrix">spaceclaim.Matrix to convert.</param>
		/// <param name="success">bool indicating if matrix was valid and conversion worked.</param>
		/// <returns>An AGX 4x4 affine rigid body transform matrix.</returns>
		public static agx.AffineMatrix4x4 ConvertMatrix( Matrix scMatrix, out bool success )
		{
			// Scale must be stripped first, or isRigidTransformation below would reject matrices
			// that carry only a negligible scale.
			scMatrix = RemoveSmallScaleFromMatrix( scMatrix );

			// Elements are read with indices swapped, [column-ish, row-ish], to transpose from the
			// ScriptAPI layout into AGX's layout, where the translation sits in the last row.
			var agxMatrix = new AffineMatrix4x4(
				 scMatrix[ 0, 0 ], scMatrix[ 1, 0 ], scMatrix[ 2, 0 ], scMatrix[ 3, 0 ],
				 scMatrix[ 0, 1 ], scMatrix[ 1, 1 ], scMatrix[ 2, 1 ], scMatrix[ 3, 1 ],
				 scMatrix[ 0, 2 ], scMatrix[ 1, 2 ], scMatrix[ 2, 2 ], scMatrix[ 3, 2 ],
				 scMatrix[ 0, 3 ], scMatrix[ 1, 3 ], scMatrix[ 2, 3 ], scMatrix[ 3, 3 ]
			);
			// The matrix is returned even when success is false, so callers must check the flag
			// before using it.
			success = agxMatrix.isFinite() && agxMatrix.isRigidTransformation();
			return agxMatrix;
		}

		/// <summary>
		/// Convert a spaceclaim matrix to a matrix accepted by AGX.
		/// </summary>
		/// <param name="scMatrix">spaceclaim.Matrix to convert.</param>
		/// <param name="success">bool indicating if matrix was valid and conversion worked.</param>
		/// <returns>An AGX 4x4 affine rigid body transform matrix.</returns>
		public static agx.Matrix4x4 ConvertMatrix4x4( Matrix scMatrix, out bool success )
		{
			scMatrix = RemoveSmallScaleFromMatrix( scMatrix );

			// Same transposed copy as ConvertMatrix, producing a general 4x4 instead of an affine
			// type.
			var agxMatrix = new agx.Matrix4x4(
				 scMatrix[ 0, 0 ], scMatrix[ 1, 0 ], scMatrix[ 2, 0 ], scMatrix[ 3, 0 ],
				 scMatrix[ 0, 1 ], scMatrix[ 1, 1 ], scMatrix[ 2, 1 ], scMatrix[ 3, 1 ],
				 scMatrix[ 0, 2 ], scMatrix[ 1, 2 ], scMatrix[ 2, 2 ], scMatrix[ 3, 2 ],
				 scMatrix[ 0, 3 ], scMatrix[ 1, 3 ], scMatrix[ 2, 3 ], scMatrix[ 3, 3 ]
			);
			success = agxMatrix.isFinite() && agxMatrix.isRigidTransformation();
			return agxMatrix;
		}

		/// <summary>
		/// Same transposed order as the AGX conversions, so the array can feed an AGX constructor
		/// directly.
		/// </summary>
		public static double[] ToArray( Matrix scMatrix )
		{
			return new double[]
			{
				scMatrix[ 0, 0 ], scMatrix[ 1, 0 ], scMatrix[ 2, 0 ], scMatrix[ 3, 0 ],
				scMatrix[ 0, 1 ], scMatrix[ 1, 1 ], scMatrix[ 2, 1 ], scMatrix[ 3, 1 ],
				scMatrix[ 0, 2 ], scMatrix[ 1, 2 ], scMatrix[ 2, 2 ], scMatrix[ 3, 2 ],
				scMatrix[ 0, 3 ], scMatrix[ 1, 3 ], scMatrix[ 2, 3 ], scMatrix[ 3, 3 ]
			};
		}

		public static Vec3 ToVector( this Point p )
		{
			return new Vec3( p.X, p.Y, p.Z );
		}

		public static Vec2 ConvertPoint( PointUV uv )
		{
			return new Vec2( uv.U, uv.V );
		}

		public static Vec3 ConvertDirection( Direction scDirection )
		{
			return new Vec3( scDirection.X, scDirection.Y, scDirection.Z );
		}
		public static Vec3 ConvertVector( Vector scVector )
		{
			return new Vec3( scVector.X, scVector.Y, scVector.Z );
		}
		public static Vector ToVector( this Vec3 v ) { return Vector.Create( v.x, v.y, v.z ); }
		public static Point ToPoint( this Vec3 v ) { return Point.Create( v.x, v.y, v.z ); }
		public static Point ToPoint( this Vector v ) { return Point.Create( v.X, v.Y, v.Z ); }
		public static Direction ToDirection( this Vec4 v ) { return Direction.Create( v.x, v.y, v.z ); }
		public static Direction ToDirection( this Vec3 v ) { return Direction.Create( v.x, v.y, v.z ); }

		public static Frame ConvertToFrame( AffineMatrix4x4 matrix )
		{
			// Invalid matrices degrade to the world frame with a warning instead of throwing, so
			// callers cannot tell a failure from an identity input.
			if( matrix.isFinite() == false )
			{
				Logger.Warning( null, "ConvertMatrix: Non-finite matrix" );
				return Frame.World;
			}
			if( matrix.isRigidTransformation() == false )
			{
				Logger.Warning( null, "ConvertMatrix: Non-rigid-transformation matrix" );
				return Frame.World;
			}

			var origin = matrix.getTranslate().ToPoint();
			// Rows 0 and 1 hold the X and Y axes because the conversion above transposed the
			// matrix; the Z axis follows from them.
			var dirX = matrix.getRow( 0 ).ToDirection();
			var dirY = matrix.getRow( 1 ).ToDirection();
			return Frame.Create( origin, dirX, dirY );
		}
		/// <summary>
		/// Unlike the AGX overload, this one reports failure as null instead of the world frame.
		/// </summary>
		public static Frame? ConvertToFrame( Matrix matrix )
		{
			bool success;
			var fromMatrix = ConvertMatrix( matrix, out success );
			if( success == false )
				return null;
			return ConvertToFrame( fromMatrix );
		}
		public static Matrix ConvertMatrix( AffineMatrix4x4 matrix )
		{
			return Matrix.CreateMapping( ConvertToFrame( matrix ) );
		}
		public static Vector ConvertDirectionToSCVector( Direction direction )
		{
			return Vector.Create( direction.X, direction.Y, direction.Z );
		}
		public static Matrix ConvertQuatToMatrix( Quat quaternion )
		{
			double angle = 0;
			agx.Vec3 axis = default( agx.Vec3 );

			// The quaternion's axis-angle form is rebuilt as a rotation about a line through the
			// origin, so no translation is added.
			quaternion.get( ref angle, ref axis );
			return Matrix.CreateRotation( Line.Create( Point.Create( 0, 0, 0 ), Direction.Create( axis.x, axis.y, axis.z ) ), angle );
		}
		#endregion

		#region STRING_REPRESENTATION
		/// <summary>
		/// Input double and a cap and it'll return 0.0 if input value was
		/// lower than the cap.
		/// </summary>
		public static double Cap( double d, bool use, double cap = 1.0E-14, int round = 2 )
		{
			// Values below the cap become exactly 0 so that tiny noise such as 1e-17 does not
			// print; other values are rounded, by default to 2 decimals.
			if( use && Math.Abs( d ) < cap )
				return 0.0;
			if( use )
				return Math.Round( d, round );
			else
				return d;
		}
		public static string ToString( Matrix matrix, bool useCap = true )
		{
			return "|" + Cap( matrix[ 0, 0 ], useCap ).ToString() + ", " + Cap( matrix[ 1, 0 ], useCap ).ToString() + ", " + Cap( matrix[ 2, 0 ], useCap ).ToString() + ", " + Cap( matrix[ 3, 0 ], useCap ).ToString() + "|" + Environment.NewLine
				+ "|" + Cap( matrix[ 0, 1 ], useCap ).ToString() + ", " + Cap( matrix[ 1, 1 ], useCap ).ToString() + ", " + Cap( matrix[ 2, 1 ], useCap ).ToString() + ", " + Cap( matrix[ 3, 1 ], useCap ).ToString() + "|" + Environment.NewLine
				+ "|" + Cap( matrix[ 0, 2 ], useCap ).ToString() + ", " + Cap( matrix[ 1, 2 ], useCap ).ToString() + ", " + Cap( matrix[ 2, 2 ], useCap ).ToString() + ", " + Cap( matrix[ 3, 2 ], useCap ).ToString() + "|" + Environment.NewLine
				+ "|" + Cap( matrix[ 0, 3 ], useCap ).ToString() + ", " + Cap( matrix[ 1, 3 ], useCap ).ToString() + ", " + Cap( matrix[ 2, 3 ], useCap ).ToString() + ", " + Cap( matrix[ 3, 3 ], useCap ).ToString() + "|";
		}
		public static string ToString( AffineMatrix4x4 matrix, bool useCap = true )
		{
			return "|" + Cap( matrix.e00, useCap ).ToString() + ", " + Cap( matrix.e01, useCap ).ToString() + ", " + Cap( matrix.e02, useCap ).ToString() + ", " + Cap( matrix.e03, useCap ).ToString() + "|" + Environment.NewLine
				+ "|" + Cap( matrix.e10, useCap ).ToString() + ", " + Cap( matrix.e11, useCap ).ToString() + ", " + Cap( matrix.e12, useCap ).ToString() + ", " + Cap( matrix.e13, useCap ).ToString() + "|" + Environment.NewLine
				+ "|" + Cap( matrix.e20, useCap ).ToString() + ", " + Cap( matrix.e21, useCap ).ToString() + ", " + Cap( matrix.e22, useCap ).ToString() + ", " + Cap( matrix.e23, useCap ).ToString() + "|" + Environment.NewLine
				+ "|" + Cap( matrix.e30, useCap ).ToString() + ", " + Cap( matrix.e31, useCap ).ToString() + ", " + Cap( matrix.e32, useCap ).ToString() + ", " + Cap( matrix.e33, useCap ).ToString() + "|";
		}
		public static string ToString( Matrix3x3 matrix, bool useCap = true )
		{
			return "|" + Cap( matrix[ 0, 0 ], useCap ).ToString() + ", " + Cap( matrix[ 0, 1 ], useCap ).ToString() + ", " + Cap( matrix[ 0, 2 ], useCap ).ToString() + "|" + Environment.NewLine
				+ "|" + Cap( matrix[ 1, 0 ], useCap ).ToString() + ", " + Cap( matrix[ 1, 1 ], useCap ).ToString() + ", " + Cap( matrix[ 1, 2 ], useCap ).ToString() + "|" + Environment.NewLine
				+ "|" + Cap( matrix[ 2, 0 ], useCap ).ToString() + ", " + Cap( matrix[ 2, 1 ], useCap ).ToString() + ", " + Cap( matrix[ 2, 2 ], useCap ).ToString() + "|";
		}
		public static string ToString( Vector v )
		{
			return v.ToString();
		}
		#endregion

		#region MONIKERS
		public static T ConvertMoniker<T>( string moniker, Document doc,
			 bool shouldWarn = true ) where T : class, IDocObject
		{
			// Null and empty monikers resolve to nothing without touching the document.
			if( moniker == null || moniker == "" )
				return null;

			try
			{
				T ret = null;
				var unresolved = Moniker<T>.FromString( moniker );
				if( unresolved != null )
				{
					ret = unresolved.Resolve( doc );
					if( ret == null )
					{
						// FirstOrDefault is used only for its early stop; the match is captured
						// through ret inside the predicate, and the return value is discarded.
						doc.GetReferencedDocuments( true ).FirstOrDefault( d =>
						{
							 return ( ret = unresolved.Resolve( d ) ) != null;
						} );
					}
					return ret;
				}
				else return null;
			}
			catch( System.Threading.LockRecursionException )
			{
				return null;
			}
		}
		#endregion

		#region MATH_HELPERS
		/// <summary>
		/// Calculates how many decimals are meaningful when logging timestamp
		/// on an given journaling frequency.
		/// </summary>
		/// <param name="journalFrequency"> The journaling frequency. </param>
		/// <returns> The number of decimals that are meaningful. </returns>
		private static int TimeDecimalsFromFrequency( double journalFrequency )
		{
			// Example: 1000 Hz gives 3 decimals and 60 Hz gives 1. Frequencies below 1 Hz give
			// negative values, which the caller's Max clamps.
			return (int)Math.Floor( Math.Log10( journalFrequency ) );
		}

		/// <summary>
		/// Takes a double formatted time value and formats it as text on the
		/// format minutes + ":" + seconds + "." + decimals.
		/// </summary>
		/// <param name="time"> Time in seconds. </param>
		/// <param name="journalFrequency">The journaling frequency in Hz.</param>
		/// <returns> Formatted time as text. </returns>
		public static string FormatTime( double time, double journalFreqency )
		{
			int minutes = (int)Math.Floor( time / 60 );
			// Negative times give a negative minute count, which D2 formatting does not handle as
			// a clock.
			int seconds = (int)( time - ( minutes * 60 ) );

			// At least 3 decimals (milliseconds) are always shown. Example: 61.25 s at 100 Hz
			// gives "01:01.250".
			int decimalWidth = Math.Max( 3, TimeDecimalsFromFrequency( journalFreqency ) );
			// The fraction is truncated, not rounded, so floating error can show 0.249 for 0.25.
			int decimals = (int)( Math.Pow( 10, decimalWidth ) * ( time - Math.Truncate( time ) ) );

			return string.Format( "{0:D2}:{1:D2}.{2:D" + decimalWidth.ToString() + "}", minutes, seconds, decimals );
		}

		/// <summary>
		/// Calculates the complete transformation matrix sequence of parents up the
		/// assembly tree from the provided component. Include all parents and
		/// their placement transforms up until the project (global) coordinate
		/// frame.
		/// </summary>
		/// <returns>
		/// The Matrix that corresponds to the coordinate transform
		/// </returns>
		public static Matrix GetCompositePlacementMatrix( IComponent component )
		{
			var comp = component;
			var mat = Matrix.Identity;

			//this loop gets the coordinate transform from global to subcomponent space
			do
			{
				// Each parent placement is multiplied on the left, so the result maps from the
				// innermost component's space out to global space.
				mat = comp.Master.Placement * mat;
				comp = comp.GetAncestor<IComponent>();
			} while( comp != null && comp.Parent.IsDeleted == false );

			return mat;
		}

		public static Vector? GetRow( this Matrix mat, int row )
		{
			// Rows 0 to 2 give the rotation part and row 3 gives the translation; any other row
			// index yields null.
			if( row > 3 )
				return null;

			if( row == 3 )
				return mat.Translation;

			return Vector.Create( mat[ row, 0 ], mat[ row, 1 ], mat[ row, 2 ] );
		}

		public static bool EqualMatrices( Matrix matA, Matrix matB, double error = 0.000001 )
		{
			// Only the 3x3 rotation part and the translation are compared, with an absolute
			// tolerance per element; the projective row is ignored.
			for( int i = 0; i < 3; i++ )
				for( int j = 0; j < 3; j++ )
					if( Math.Abs( matA[ i, j ] - matB[ i, j ] ) > error )
						return false;

			return EqualVectors( matA.Translation, matB.Translation, error );
		}

		public static bool EqualVectors( Vector vecA, Vector vecB, double error = 0.000001 )
		{
			var diff = vecA - vecB;
			for( int i = 0; i < 3; ++i )
				if( Math.Abs( diff[ i ] ) > error )
					return false;

			return true;
		}

		#endregion MATH_HELPERS

		#region EXTENSIONS

		public static Vec3 ToAgxVector( this Vector vec )
		{
			return ConvertVector( vec );
		}

		public static Vec3 ToAgxVector( this Direction direction )
		{
			// The unit vector is taken so that the result always has length 1.
			return ConvertVector( direction.UnitVector );
		}

		public static string ToFormatedString( this Vector vec )
		{
			return UnitHelper.Length.Format( vec.X ) + ", " + UnitHelper.Length.Format( vec.Y ) + ", " + UnitHelper.Length.Format( vec.Z );
		}

		public static string ToFormatedString( this Point point )
		{
			return UnitHelper.Length.Format( point.X ) + ", " + UnitHelper.Length.Format( point.Y ) + ", " + UnitHelper.Length.Format( point.Z );
		}

		public static string ToFormatedString( this bool value )
		{
			return value ? "enabled" : "disabled";
		}

		public static string ToFormatedStringTranslated( this bool value )
		{
			return value ? Resources.Enabled : Resources.Disabled;
		}

		public static string CenterOfMassToFormatedString( this MassProperties massProperties )
		{
			if( massProperties != null )
			{
				return massProperties.PrincipleAxes.Origin.ToFormatedString();
			}
			return null;
		}

		public static bool HasNaN( this Matrix matrix )
		{
			for( int i = 0; i < 4; ++i )
				for( int j = 0; j < 4; ++j )
					if( double.IsNaN( matrix[ i, j ] ) )
						return true;
			return false;
		}

		/// <summary>
		/// If value is too small then the number of decimals need to be changed.
		/// If number of decimals are changed (made positive the totalwidthbeforeDecimal
		/// needs to be increased, for tooltip output.
		/// </summary>
		public static string FormatDoubleWithPrecisionAndPrefixZeros( double value, int precision, int totalWidthBeforeDecimal )
		{
			// Values smaller than the precision can show, such as 0.0001 with 2 decimals, get
			// enough decimals for one significant digit. The width grows by the same amount so
			// padding still lines up.
			if( -GetMagnitude( value ) > precision )
			{
				totalWidthBeforeDecimal = totalWidthBeforeDecimal + ( -GetMagnitude( value ) + 1 ) - precision;
				precision = -GetMagnitude( value ) + 1;
			}
			// Invariant culture guarantees a '.' separator, which the IndexOf below depends on.
			var valStr = value.ToString( "F" + precision.ToString(), System.Globalization.CultureInfo.InvariantCulture );
			var diff = totalWidthBeforeDecimal - valStr.IndexOf( '.' );
			// Zeros are prepended ahead of any minus sign, so a negative value comes out as, for
			// example, "0-5.00".
			if( diff <= 0 )
				return valStr;
			else
				return new string( '0', diff ) + valStr;
		}

		public static int GetMagnitude( double value )
		{
			// Zero has no logarithm, so it is given magnitude 0. Example: 0.005 gives -3 and 250
			// gives 2.
			return value == 0 ? 0 : (int)Math.Floor( Math.Log10( Math.Abs( value ) ) );
		}

		#endregion

	}
}
