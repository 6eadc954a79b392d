using UnityEngine;

/// <summary>
/// The level scene's controller, as far as ads need it: its audio is muted for a video and given
/// back after.
/// </summary>
public class GameController : MonoBehaviour
{
	public AudioSource[] audioSources;

	public float[] GetVolumes()
	{
		float[] volumes = new float[audioSources.Length];
		for (int i = 0; i < audioSources.Length; i++)
			volumes[i] = audioSources[i].volume;
		return volumes;
	}

	public void StopMainAudio()
	{
		foreach (AudioSource s in audioSources)
			s.volume = 0.0f;
	}

	public void SetVolumes(float[] volumes)
	{
		for (int i = 0; i < audioSources.Length; i++)
			audioSources[i].volume = volumes[i];
	}
}
