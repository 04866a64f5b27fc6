/*
 * Exposes the AudioMgr on the object that ran Awake through a static accessor, and plays one-shot
 * clips loaded by name from the Resources audio folder.
 */
using UnityEngine;

public class AudioMgr : MonoBehaviour
{
    static GameObject go;
    static AudioMgr adMgr;

    public AudioSource sound;

    public static AudioMgr getInstance()
    {
        if (adMgr == null)
        {
            adMgr = go.GetComponent<AudioMgr>();
        }

        return adMgr;
    }

    private void Awake()
    {
        go = this.gameObject;
    }

    public void PlaySound(string soundName)
    {
        AudioClip clip = Resources.Load("audio/" + soundName) as AudioClip;
        sound.PlayOneShot(clip);
    }
}
