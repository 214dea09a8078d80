/*
 * Shifts its own transform along the line from the focus point to the camera by a signed
 * amplitude; GameCamera calls UpdateAll each frame while it is Active. Shake starts a new shake
 * only when its distance-attenuated amplitude beats currentAmplitude. Explosion mode decays as a
 * cosine until Stop, and other modes keep Perlin noise running until Stop.
 */
using UnityEngine;

namespace Pellabex.Outpost.Game.Camera
{
	public class ShakeModifier : CameraModifier
	{
		private const float MaxRange = 5f;

		public float FallOff = 0.9f;
		public float Frequency = 100f;

		public float DamageScale = 8f;

		private float time;
		private UnityEngine.Camera mainCamera;
		private float amplitude;
		private float currentAmplitude;
		private ShakeMode mode;

		public override void Enable(UnityEngine.Camera unityCamera)
		{
			Active = true;
			time = 0;
			mainCamera = unityCamera;
			amplitude = 0f;
			currentAmplitude = 0f;
		}

		public override void UpdateAll(Vector3 position)
		{
			time += Time.deltaTime;

			var amplitude = this.amplitude * DamageScale;

			if (mode == ShakeMode.Explosion)
			{
				// Decay reaches 0.01 after about 5.1 seconds with FallOff 0.9, and then the shake
				// stops.
				var amp = Mathf.Exp(-FallOff * time);
				if (amp < 0.01f)
				{
					Stop();
				}
				currentAmplitude = amplitude * amp * Mathf.Cos(time * Frequency);
			}
			else
			{
				currentAmplitude = amplitude * ((Mathf.PerlinNoise(time * Frequency, 0) * 2f) - 1f);
			}

			var cameraPos = mainCamera.transform.position;
			var direction = cameraPos - position;

			transform.localPosition = transform.InverseTransformDirection(direction.normalized) * currentAmplitude;
		}

		public void Stop()
		{
			Active = false;
			currentAmplitude = 0f;
			amplitude = 0f;
			time = 0;
		}

		public void Shake(float amplitude, float distance, ShakeMode mode = ShakeMode.Auto)
		{
			if (distance >= MaxRange)
			{
				return;
			}

			// Falls off linearly to zero at MaxRange, so amplitude 2 at distance 2.5 gives 1.
			var newAmplitude = amplitude * (1 - (distance / MaxRange));
			if (newAmplitude <= currentAmplitude)
			{
				return;
			}
			this.mode = mode;
			time = 0;
			this.amplitude = newAmplitude;
			Active = true;
		}
	}
}
