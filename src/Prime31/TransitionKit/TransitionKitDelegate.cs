/*
 * Declares what an object supplies to a screen transition: a shader, and a coroutine that runs
 * while the screen is hidden.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Prime31.TransitionKit
{
	public interface TransitionKitDelegate
	{
		// target should return their desired shader when this is called
		Shader shaderForTransition();
		
		// called when screen is fully obscured. You can optionally return wait for frame end or other stuff here.
		// the transition will continue once you return false from MoveNext();
		IEnumerator onScreenObscured( TransitionKit transitionKit );
	}
}
