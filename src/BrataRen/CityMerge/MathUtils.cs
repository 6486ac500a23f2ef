/*
 * Vector helpers for projecting onto a plane given by a normal and a point on it. The normal is
 * expected to be unit length; otherwise distances come out scaled by its length.
 */
using UnityEngine;
using BrataRen.CityMerge.Data;

using BrataRen.Framework.Services;
using BrataRen.Framework.Services.UserService;

using System;

namespace BrataRen.CityMerge
{
    public class MathUtils {
        public MathUtils (){ }

        public static Vector3 SetVectorLength(Vector3 vector, float size){
            Vector3 vectorNormalized = Vector3.Normalize(vector);
            return vectorNormalized = vectorNormalized * size;
        }

        public static float SignedDistancePlanePoint(Vector3 planeNormal, Vector3 planePoint, Vector3 point){
            return Vector3.Dot(planeNormal,(point - planePoint));
        }

        public static Vector3 ProjectVectorOnPlane(Vector3 planeNormal, Vector3 vector){
            return vector - (Vector3.Dot(vector,planeNormal) * planeNormal);
        }

        public static Vector3 ProjectPointOnPlane(Vector3 planeNormal, Vector3 planePoint,  Vector3 point ){

            // Example: a normal of (0,1,0) through (0,2,0) and the point (3,5,1) give distance 3,
            // a move of -3 along the normal, and the result (3,2,1).
            float distance = SignedDistancePlanePoint(planeNormal,planePoint,point);
            distance *= -1;
            Vector3 translationVector = SetVectorLength(planeNormal,distance);

            return point + translationVector;
        }
    }
}
