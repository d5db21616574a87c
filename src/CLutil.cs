/*
 * Static helpers for number and time formatting, linear range mapping with or without clamping, an
 * elastic ease, Unix timestamps and a readable hierarchy path for log messages.
 */
using System;
using UnityEngine;

public class CLutil  {
  /// <summary>
  /// Built lazily on the first GetCurrentTimestamp call, then reused.
  /// </summary>
  static DateTime epoch;
  static bool epochSet = false;

	public static string FormatInteger(int val){
		return string.Format("{0:n0}", val);
	}

	public static string FormatCost(int cost){
		// Zero and negative costs show the localized free text instead of a dollar amount.
		if(cost > 0)
			return "$" + string.Format("{0:n0}", cost);
		
		return SmartLocalization.LanguageManager.Instance.GetTextValue("Misc.Free");
	}

  public static int GetCurrentTimestamp(){
    if(!epochSet){
     epoch = new DateTime(1970,1,1,0,0,0,DateTimeKind.Utc);
     epochSet = true;
    }
    
    // Whole seconds since 1970-01-01 UTC, truncated to int.
    return (int)DateTime.UtcNow.Subtract(epoch).TotalSeconds;
  }

  /// <summary>
  /// For example, 5 in 0..10 mapped to 100..200 gives 150. Inputs at or beyond either end return
  /// that end. Equal input bounds therefore never reach the division.
  /// </summary>
  public static float MapRange_clamp(float val, float input_from, float input_to, float output_from, float output_to){
    if(val <= input_from ){
      return output_from;
    }
    if(val >= input_to )
      return output_to;

    return output_from + ((val - input_from)/(input_to-input_from))  * (output_to - output_from);
  }

  public static float MapRange_noclamp(float val, float inMin, float inMax, float outMin, float outMax){
  	// Extrapolates outside the input range: 15 over 0..10 mapped to 0..1 gives 1.5.
  	return outMin + (val - inMin)/(inMax-inMin) * (outMax - outMin);
  }

  public static float MapRange_clamp_easeOutElastic(float val, float inMin, float inMax, float outMin, float outMax, float period = 0.3f){
		// Normalizes to 0..1 and applies an elastic ease-out that overshoots 1 and settles back.
		// It then maps without clamping, so the overshoot carries into the output.
		float x_t = MapRange_clamp(val, inMin, inMax, 0, 1);
		
		// The endpoints pass through unchanged, so the ease starts and ends exactly on outMin and
		// outMax.
		if (x_t == 0.0f || x_t == 1.0f) {
			// Do nothing
		} else {
			var s = period / 4.0f;
			x_t = Mathf.Pow(2.0f, -10.0f * x_t ) * Mathf.Sin( ( x_t - s ) * ( 2.0f * Mathf.PI ) / period ) + 1.0f;
		}

		float outVal = MapRange_noclamp(x_t, 0, 1, outMin, outMax);

		return outVal;
  }

  	public static string Format_HHMMSS(int totalSeconds){
		// For example, 3725 gives 01, 02 and 05 with unit labels. Under an hour, only minutes and
		// seconds are shown.
		if(totalSeconds >= 3600){
			int hours = totalSeconds/3600;
			int minutes = (totalSeconds/60)%60;
			int seconds = totalSeconds%60;
			
			return hours.ToString("00") + "小时" + minutes.ToString("00") + "分" + seconds.ToString("00") + "秒";
		}
		else{
			int minutes = totalSeconds/60;
			int seconds = totalSeconds%60;
			
			return minutes.ToString("00") + "分" + seconds.ToString("00") + "秒";
		}
	}

	public static string Format_HHMMSS_TW(int totalSeconds)
	{
		TimeSpan realTime = new TimeSpan(0,0,MissionsManager.Instance.GetRefreshTime());

		return String.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("Station.Time"),realTime.Hours.ToString(),realTime.Minutes,realTime.Seconds);
	}
	
	public static string Format_HHMM(int totalSeconds){
		// Hours are not wrapped at 24.
		int hours = totalSeconds/3600;
		int minutes = (totalSeconds/60)%60;
		
		return hours.ToString("00") + "小时" + minutes.ToString("00") + "分";
	}

	public static string GetHierarchyPath(GameObject gameObject){
		// Prepends each ancestor name, giving root->...->object, or "<null>" for no object.
		string path = gameObject != null ? gameObject.name : "<null>";

		while(gameObject != null){
			if(gameObject.transform.parent != null){
				gameObject = gameObject.transform.parent.gameObject;
			}
			else{
				gameObject = null;
			}

			if(gameObject != null){
    			path = gameObject.name + "->" + path;
    		}
		}

		return path;
	}
}
