using SpaceClaim.Api.V251.Extensibility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using agxSDK;

namespace SelsaTo
{
  public class GeometryComplexity
  {
    public static readonly Color NO_COLOR = Color.Gray;

    /// <summary>
    /// Sets a minimum scale of 10 ms per colour, so with 11 colours any maximum below 110 ms is
    /// treated as 110 ms.
    /// </summary>
    public const double MIN_DELTA_MS = 10.0;

    public void Reset()
    {
      m_complexity.Clear();
      m_min = TimeSpan.MaxValue;
      m_max = TimeSpan.FromSeconds( 0 );
    }

    public static Dictionary<int, Color> Colors { get { return m_calculationColors; } }

    /// <summary>
    /// Remove the the Design body from the Geometry complexity and 
    /// update the minimum and the maximum if needed.
    /// If the body was the minimum or the maximum update that body
    /// and them find the new minimum and the new maximum.
    /// </summary>
    public void Remove( DesignBodyMesh designBody )
    {
      if ( m_complexity.ContainsKey( designBody ) ) {
        var removedComplexity = m_complexity[ designBody ];
        m_complexity.Remove( designBody );
        // When the removed entry held the minimum or the maximum, that value is recomputed from
        // the rest, or reset when none remain.
        if ( m_min == removedComplexity ) {
          m_min = m_complexity.Count > 0 ? m_complexity.Values.Min() : TimeSpan.MaxValue;
        }

        if ( m_max == removedComplexity ) {
          m_max = m_complexity.Count > 0 ? m_complexity.Values.Max() : TimeSpan.FromSeconds( 0 );
        }
      }
    }

    /// <summary>
    /// Add or update the Design body with the actual calculation duration, and update the
    /// minimum and the maximum of the GeometryComplexity.
    /// </summary>
    public void Add( DesignBodyMesh designBody, TimeSpan calculationDuration )
    {
      // A repeated entry only ever grows to a longer duration; shorter ones are ignored, and the
      // minimum is not raised.
      if ( m_complexity.ContainsKey( designBody ) && calculationDuration > m_complexity[ designBody ] ) {
        m_complexity[ designBody ] = calculationDuration;
        m_max = calculationDuration > m_max ? calculationDuration : m_max;
      }
      else if ( !m_complexity.ContainsKey( designBody ) ) {
        m_complexity.Add( designBody, calculationDuration );
        m_min = calculationDuration < m_min ? calculationDuration : m_min;
        m_max = calculationDuration > m_max ? calculationDuration : m_max;
      }
    }

    /// <summary>
    /// The longest time it takes to initialize the design geometry.
    /// </summary>
    /// <returns>The the longest initialization time</returns>
    public TimeSpan Max()
    {
      if ( m_complexity.Count > 0 )
        return m_max;

      return TimeSpan.FromSeconds( 0 );
    }

    /// <summary>
    /// The shortest time it takes to initialize the design body.
    /// </summary>
    /// <returns>The shortest time it takes to initialize a design body.</returns>
    public TimeSpan Min()
    {
      if ( m_complexity.Count > 0 )
        return m_min;

      return TimeSpan.FromSeconds( 0 );
    }

    /// <summary>
    /// Get the time it takes to initialize the design body geometry.
    /// </summary>
    /// <param name="designBody">The body to get the timing from.</param>
    /// <returns>The time to initilize the design body.</returns>
    public TimeSpan GetCalculationDuration( DesignBodyMesh designBody )
    {
      if ( m_complexity.ContainsKey( designBody ) )
        return m_complexity[ designBody ];
      else
        return TimeSpan.FromSeconds( 0 );
    }

    /// <summary>
    /// True if the simulation has run with this body, else false.
    /// </summary>
    /// <param name="designBody">The body to get the state from.</param>
    /// <returns>True if the simulation has run with this body</returns>
    public bool HasCalculationColor( DesignBodyMesh designBody )
    {
      return m_complexity.ContainsKey( designBody );
    }

    public Color GetCalculationColor( DesignBodyMesh designBody )
    {
      if ( m_complexity.ContainsKey( designBody ) ) {
        var durationMs = m_complexity[ designBody ].TotalMilliseconds;
        return GetCalculationColor( durationMs );
      }
      else
        return NO_COLOR;
    }

    private Color GetCalculationColor( double durationMs )
    {
      // A worked example with 11 colours and a 220 ms maximum: 110 ms gives a fraction of 0.5 and
      // index 5, and 220 ms clamps to index 10.
      var maxValue = Math.Max( Max().TotalMilliseconds, MIN_DELTA_MS * m_calculationColors.Count );
      var fraction = durationMs / maxValue;
      var index = Math.Max( 0, Math.Min( (int)( fraction * m_calculationColors.Count ), m_calculationColors.Count - 1 ) );
      return m_calculationColors[index];
   }

    /// <summary>
    /// Dictionary containing all design bodies with corresponding calculation duration.
    /// </summary>
    private Dictionary<DesignBodyMesh, TimeSpan> m_complexity = new Dictionary<DesignBodyMesh, TimeSpan>();
    private TimeSpan m_min = TimeSpan.MaxValue;
    private TimeSpan m_max = TimeSpan.FromSeconds( 0 );

    /// <summary>
    /// The keys run from 0 to Count-1 in order, because the colour index is used directly as the
    /// key.
    /// </summary>
    private static Dictionary<int, Color> m_calculationColors = new Dictionary<int, Color>
    {
      { 0, Color.FromArgb(   0,   0, 255 ) },
      { 1, Color.FromArgb(   0,  65, 255 ) },
      { 2, Color.FromArgb(   0, 190, 255 ) },
      { 3, Color.FromArgb(   0, 255, 200 ) },
      { 4, Color.FromArgb(   0, 255, 100 ) },
      { 5, Color.FromArgb(   0, 255,   0 ) },
      { 6, Color.FromArgb( 100, 255,   0 ) },
      { 7, Color.FromArgb( 200, 255,   0 ) },
      { 8, Color.FromArgb( 255, 190,   0 ) },
      { 9, Color.FromArgb( 255,  75,   0 ) },
      { 10, Color.FromArgb( 255,   0,   0 ) }
    };
  }
}
