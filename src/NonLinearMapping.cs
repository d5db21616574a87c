/*
 * Maps an input through a serializable table of points by straight-line interpolation between
 * neighbouring points. Outside the table it clamps to the first or last output, and the points are
 * read in ascending input_from order.
 */
using UnityEngine;

[System.Serializable]
public class NonLinearMapping
{
	[System.Serializable]
	public struct Mapping
	{
		public float input_from, output_to;
	}

	public Mapping[] mappings;

	public float ValueForInput( float input )
	{
		int mappingsCount = mappings.Length;
		if( mappingsCount >= 2 )
		{
			if( input < mappings[ 0 ].input_from ) return mappings[ 0 ].output_to;
					
			for( int i = 1; i < mappingsCount; i++ )
				if( input <= mappings[ i ].input_from )
				{
					float prevInputFrom = mappings[ i - 1 ].input_from;
					float inputFrom = mappings[ i ].input_from;
					float prevOutputTo = mappings[ i - 1 ].output_to;
					float outputTo = mappings[ i ].output_to;
					// Example: points (0,0), (10,100), (20,150) and input 15 stop at i = 2 and
					// give 100 + 0.5 * 50 = 125.
					return prevOutputTo + ( ( input - prevInputFrom ) / ( inputFrom - prevInputFrom ) ) * ( outputTo - prevOutputTo );
				}

			return mappings[ mappingsCount - 1 ].output_to; // Value exceeded max
		}
		else if( mappingsCount == 1 )
			return mappings[ 0 ].output_to;

		// An empty table yields 0.
		return 0f;
	}
}
