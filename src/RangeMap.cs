/*
 * Linearly remaps an input range onto an output range, clamping at both ends.
 */
using UnityEngine;

[System.Serializable]
public class RangeMap
{
	public float input_from, input_to, output_from, output_to;

	public RangeMap( float _input_from, float _input_to, float _output_from, float _output_to )
	{
		input_from = _input_from;
		input_to = _input_to;
		output_from = _output_from;
		output_to = _output_to;
	}

	public float ValueForInput( float input )
	{
		if( input <= input_from ) return output_from;
		if( input >= input_to ) return output_to;

		// Example: mapping 0..10 onto 1..3, input 5 gives 1 + 0.5 * 2 = 2.
		return output_from + ( ( input - input_from ) / ( input_to - input_from ) ) * ( output_to - output_from );
	}
}
