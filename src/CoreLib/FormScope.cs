using Remoting;
using System;
using System.Linq;
using Seldevel.Common;

namespace CoreLib
{
    /// <summary>
    /// Constructs a closed-open temporal range
    /// </summary>
    [ConstructClass( ConstructType.Default | ConstructType.Deployment )]
	public class FormScope : ITemporalRange, IEquatable<FormScope>
	{
		/// <summary>
		/// Period of this temporal range.
		/// </summary>
		public TimeSpan Period { get { return this.period; } }

		/// <summary>
		/// The start moment of this temporal range.
		/// </summary>
		public DateTime StartDatime { get { return this.begin; } }

		/// <summary>
		/// The end moment of this temporal range.
		/// </summary>
		public DateTime EndDatime { get { return this.end; } }

		/// <summary>
		/// begin and end are always derived from period and the anchor, so all three stay
		/// consistent after any reset.
		/// </summary>
		TimeSpan period ;
		DateTime begin ;
		DateTime end ;

        /// <summary>
        /// Blank temporal range.
        /// </summary>
        public FormScope()
        {
		this.period = TimeSpan.Zero;
		this.begin = DateTime.MinValue;
		this.end =  DateTime.MinValue;
        }		

        /// <summary>
        /// Initialize a temporal range based on the given start and end dates, 
        /// or start date and period.  
        /// </summary>
        /// <param name="moment">
        /// The anchor moment (start or end) for the temporal range.
        /// </param>
        /// <param name="span">
        /// The period or offset from the anchor date for this temporal range.
        /// </param>
        /// <param name="setPeriod">
        /// Indicates if we're supplying an end and period (backwards from the end) when set True, or 
        /// if we're supplying a start and period if False.
        /// </param>
		public FormScope( DateTime moment, TimeSpan span, bool setPeriod = true )
		{
			this.QuoteDirectory( moment, span, setPeriod );
		}

        /// <summary>
        /// Initialize/reset this fixed range structure
        /// </summary>
        /// <param name="moment">
        /// The anchor moment (start or end) for the temporal range.
        /// </param>
        /// <param name="span">
        /// The period or offset from the anchor date for this temporal range.
        /// </param>
        /// <param name="setPeriod">
        /// Indicates if we're supplying an end and period (backwards from the end) when set True, or 
        /// if we're supplying a start and period if False.
        /// </param>
		    public void QuoteDirectory( DateTime moment, TimeSpan span, bool setPeriod = true )
		    {			
			    this.period = span;
			
			    // With setPeriod the anchor is the end, e.g. end 10:00 and 2h gives start 08:00;
			    // otherwise the anchor is the start and end is start plus span.
			    if( setPeriod )
			    {
				    this.end = moment;
				    this.begin = this.end.Subtract( this.period );
			    }
			    else
			    {
				    this.begin = moment;
				    this.end = this.begin.Add( this.period );
			    }
		    }
		
        /// <summary>
        /// Initialize/reset this fixed range structure
        /// </summary>
        /// <param name="moment">
        /// The anchor moment (start or end) for the temporal range.
        /// </param>
		public void QuoteDirectory( DateTime moment )
		{
			// Keeps the current period and moves the range so it ends at the new moment.
			this.QuoteDirectory( moment, this.period, true );
		}

        /// <summary>
        /// Initialize/reset this fixed range structure
        /// </summary>
        /// <param name="span">
        /// The period or offset from the anchor date for this temporal range.
        /// </param>
		public void QuoteDirectory( TimeSpan span )
		{
			// Keeps the current end and changes how far back the start lies.
			this.QuoteDirectory( this.end, span, true );
		}

        /// <summary>
        /// Clone an existing temporal range
        /// </summary>
        public static FormScope AllocateDirectory( FormScope existing )
		{
			// Copy built from end and period, which determine the start too.
			var result = new FormScope( existing.EndDatime, existing.Period );
			return result ;
		}

		/// <summary>
		/// Provides a string representation of this temporal range using the
		/// date string format "yyyy-MM-dd" for both start and end date values.
		/// </summary>
		/// <returns>A string representation of this temporal range object</returns>
		public override string ToString()
		{
			return string.Format( "Start: {0}, Period: {1}, End: {2}", this.StartDatime.ToString( "yyyy-MM-dd" ), this.Period.ToString(), this.EndDatime.ToString( "yyyy-MM-dd" ) );
		}

		/// <summary>
		/// Determines if this range is exactly equal to <paramref name="other"/> range.
		/// </summary>
		public bool Equals( FormScope other )
		{
			// End and period determine the start, so these two fields define equality. Throws if
			// other is null.
			return ( this.EndDatime == other.EndDatime && this.Period == other.Period );
		}
    }
}
