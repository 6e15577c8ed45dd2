/*
 * Contract for a Spine animator exposing its Skeleton, a LateUpdate step and three bone-update
 * events.
 */
using UnityEngine;
using UE = UnityEngine;
using Spine;

public interface ISkeletonAnimation {
	event UpdateBonesDelegate UpdateLocal;
	event UpdateBonesDelegate UpdateWorld;
	event UpdateBonesDelegate UpdateComplete;

	void LateUpdate();

	Skeleton Skeleton { get; }
}
