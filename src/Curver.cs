/*
 * Samples a Bezier curve whose control points are the input array, evaluating each sample by
 * repeated linear interpolation (De Casteljau).
 */
using System.Collections.Generic;
using UnityEngine;

public class Curver : MonoBehaviour {
    
    public static Vector3[] MakeSmoothCurve(Vector3[] arrayToCurve, float smoothness)
    {
        int curvedLength = 0;
        int pointsLength = 0;

        if (smoothness < 1f) smoothness = 1f;
        
        pointsLength = arrayToCurve.Length;
        // Smoothness is rounded to an integer, and the curve gets curvedLength+1 samples. For
        // example, 3 points at smoothness 2 give curvedLength 5 and six samples at t = 0, 0.2,
        // ..., 1.
        curvedLength = (pointsLength*Mathf.RoundToInt(smoothness)) - 1;

        List<Vector3> curvedPoints = new List<Vector3>(curvedLength);
        List<Vector3> points;

        float t = 0.0f;

        for (int i = 0; i < curvedLength+1; i++) 
        {
            t = Mathf.InverseLerp(0, curvedLength, i);
            points = new List<Vector3>(arrayToCurve);
        
            for(int j = pointsLength-1; j > 0; j--) {
                for (int k = 0; k < j; k++) {
                        points[k] = (1-t)*points[k] + t*points[k+1];
                        }
            }
            
            curvedPoints.Add(points[0]);
        }

        return(curvedPoints.ToArray());
    }
	
}
