/*
 * Signature for Spine bone-update events, passing a SkeletonRenderer to each handler.
 */
using UnityEngine;

public delegate void UpdateBonesDelegate (SkeletonRenderer skeletonRenderer);
