// Stand-in for the Unity engine's ParticleSystem: keeps its settings and whether it plays; no particles are simulated.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		bool playing;
		bool paused;

		public float duration = 5f;
		public bool loop = true;
		public bool playOnAwake = true;
		public float startDelay;
		public float startLifetime = 5f;
		public float startSpeed = 5f;
		public float startSize = 1f;
		public float startRotation;
		public Color startColor = Color.white;
		public float emissionRate = 10f;
		public float playbackSpeed = 1f;
		public float time;
		public int maxParticles = 1000;
		public bool enableEmission = true;
		public float gravityModifier;
		/// <summary>
		/// Always 0, and Clear, Simulate and Emit do nothing, where Unity counts, removes, advances
		/// and spawns particles; IsAlive gives only whether it plays.
		/// </summary>
		public int particleCount { get { return 0; } }
		public bool isPlaying { get { return playing; } }
		public bool isPaused { get { return paused; } }
		public bool isStopped { get { return !playing && !paused; } }

		public void Play() { Play(true); }
		public void Play(bool withChildren) { playing = true; paused = false; if (withChildren) foreach (ParticleSystem p in Children()) p.Play(false); }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { playing = false; paused = false; if (withChildren) foreach (ParticleSystem p in Children()) p.Stop(false); }
		public void Pause() { Pause(true); }
		public void Pause(bool withChildren) { if (playing) { playing = false; paused = true; } if (withChildren) foreach (ParticleSystem p in Children()) p.Pause(false); }
		public void Clear() { }
		public void Clear(bool withChildren) { }
		public void Simulate(float t) { }
		public void Emit(int count) { }
		public bool IsAlive() { return playing; }
		public bool IsAlive(bool withChildren) { return playing; }

		ParticleSystem[] Children()
		{
			ParticleSystem[] all = GetComponentsInChildren<ParticleSystem>(true);
			return System.Array.FindAll(all, p => p != this);
		}
	}
}
