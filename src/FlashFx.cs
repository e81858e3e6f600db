/*
 * About half of the instances destroy themselves on start. Each one that stays flashes at random
 * intervals of 1 to 3 seconds, using coroutines that grow the light's range to 7 at flashSpeed per
 * second and then shrink it back to 0. The mesh renderer is shown and hidden together with the
 * light.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Light))]
[RequireComponent(typeof(MeshRenderer))]
public class FlashFx : MonoBehaviour 
{
	public Light _light;
	public MeshRenderer meshRenderer;
	public float flashSpeed = 50f;

	bool active;
	float countdown;

	void Start()
	{
		// Without a light only the mesh is hidden; Update still runs, but LightOn exits at once,
		// so nothing flashes.
		if (_light == null) {
			if (meshRenderer != null) {
				meshRenderer.enabled = false;
			}
			return;
		}

		active = Random.Range (0f, 1f) > .5f;

		if (!active)
		{
            _light.enabled = meshRenderer.enabled = false;
			
			Destroy(this.gameObject);
			return;
		}

		ResetCountdown ();

		_light.range = 0f;
		_light.enabled = meshRenderer.enabled = false;
	}

	void Update()
	{
		countdown -= Time.deltaTime;
		if (countdown <= 0f) 
		{
			// At speed 50 the range reaches 7 in about 0.14 s and falls back in about 0.14 s, so
			// with at least 1 second between starts each flash ends before the next one begins.
			StartCoroutine (LightOn());
			ResetCountdown ();
		}
	}

	void ResetCountdown()
	{
		countdown = Random.Range (1f, 3f);
	}

	IEnumerator LightOn() 
	{
		if (_light == null)
			yield break;

		_light.enabled = meshRenderer.enabled = true;

		while(_light.range < 7f)
		{
			_light.range += Time.deltaTime * flashSpeed;
			yield return CoroutineOptimization.WaitEndFrame;
		}

		StartCoroutine(LightOff());
	}

	IEnumerator LightOff() 
	{
		while(_light.range > 0f) 
		{
			// The clamp stops the range below 0, so the loop ends at exactly 0 and the light is
			// switched off.
			_light.range = Mathf.Clamp(_light.range - Time.deltaTime * flashSpeed, 0f, 7f);
			yield return CoroutineOptimization.WaitEndFrame;
		}

		_light.enabled = meshRenderer.enabled = false;
	}
}
