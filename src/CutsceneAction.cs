/*
 * Drives a cutscene actor held as a Unity Animation: it registers up to four clips under the names
 * "Cut1" to "Cut4", plays them by index, plays up to eight sound effects through SystemSFX and
 * swaps hand items through the actor's AvatarConfig. Public methods without parameters pass a
 * fixed index to private dispatchers. Refresh prepares the current actor: it hides weapon slots
 * and song controllers, lowers a mounted actor by 0.3, adds FakeUnit, starts "Cut1" and attaches
 * AttachedObject children. SetActor swaps in a new actor and calls Refresh, and loweredActor keeps
 * the 0.3 offset from being applied twice.
 */
using UnityEngine;

public class CutsceneAction : MonoBehaviour
{
    public AudioClip SFX1;
    public AudioClip SFX2;
    public AudioClip SFX3;
    public AudioClip SFX4;
    public AudioClip SFX5;
    public AudioClip SFX6;
    public AudioClip SFX7;
    public AudioClip SFX8;
    public Camera Camera1;
    public Camera Camera2;
    public Camera Camera3;
    public Camera Camera4;
    public AnimationClip AnimationClip1;
    public AnimationClip AnimationClip2;
    public AnimationClip AnimationClip3;
    public AnimationClip AnimationClip4;
    public bool IsFinished = false;
    public bool IsNoWeapon = false;
    public Animation Actor;
    /// <summary>
    /// Holds the actor whose local y Refresh moved down by 0.3. Refresh skips the move when this
    /// equals Actor, so calling Refresh again does not lower the actor further. SetActor uses it to
    /// raise the old actor back before copying its transform.
    /// </summary>
    private Animation loweredActor;

    /// <summary>
    /// Sets the flag before deactivating and destroying. Unity defers Destroy to the end of the
    /// frame, so this component can still be reached until then.
    /// </summary>
    public void OnFinish()
    {
        this.IsFinished = true;
        this.gameObject.SetActive(false);
        GameObject.Destroy(this.gameObject);
    }


    public void ChangeRightHand(int id)
    {
        // Only the actor's own GameObject is searched, not its children. Actor must be assigned.
        AvatarConfig avatar = Actor.GetComponent<AvatarConfig>();
        if (avatar != null)
        {
            avatar.ChangeRightHand(id);
        }
    }

    public void ChangeLeftHand(int id)
    {
        AvatarConfig avatar = Actor.GetComponent<AvatarConfig>();
        if (avatar != null)
        {
            avatar.ChangeLeftHand(id);
        }
    }

    /// <summary>
    /// Each index from 1 to 8 selects the matching SFX field. Any other value plays nothing.
    /// </summary>
    private void playSFX(int i)
    {
        if (i == 1)
        {
            SystemSFX.GetInstance().Play(SFX1);
        }

        if (i == 2)
        {
            SystemSFX.GetInstance().Play(SFX2);
        }

        if (i == 3)
        {
            SystemSFX.GetInstance().Play(SFX3);
        }

        if (i == 4)
        {
            SystemSFX.GetInstance().Play(SFX4);
        }

        if (i == 5)
        {
            SystemSFX.GetInstance().Play(SFX5);
        }
        if (i == 6)
        {
            SystemSFX.GetInstance().Play(SFX6);
        }
        if (i == 7)
        {
            SystemSFX.GetInstance().Play(SFX7);
        }
        if (i == 8)
        {
            SystemSFX.GetInstance().Play(SFX8);
        }
    }

    private void switchCamera(int i)
    {
 
    }

    /// <summary>
    /// The names must match the ones Refresh passes to AddClip. An index outside 1 to 4 plays
    /// nothing.
    /// </summary>
    private void playAnimation(int i)
    {

        if (i == 1)
        {
            Actor.Play("Cut1");
        }

        if (i == 2)
        {
            Actor.Play("Cut2");
        }

        if (i == 3)
        {
            Actor.Play("Cut3");
        }
        
        if (i == 4)
        {
            Actor.Play("Cut4");
        }

    }

    /// <summary>
    /// These take no arguments so they can be called without one, and each fixes its own index.
    /// </summary>
    public void PlaySFX1()
    {
        playSFX(1);
    }

    public void PlaySFX2()
    {
        playSFX(2);
    }

    public void PlaySFX3()
    {
        playSFX(3);
    }

    public void PlaySFX4()
    {
        playSFX(4);
    }

    public void PlaySFX5()
    {
        playSFX(5);
    }

    public void PlaySFX6()
    {
        playSFX(6);
    }

    public void PlaySFX7()
    {
        playSFX(7);
    }
    public void PlaySFX8()
    {
        playSFX(8);
    }

    public void SwitchCamera1()
    {
        switchCamera(1);
    }

    public void SwitchCamer21()
    {
        switchCamera(2);
    }

    public void SwitchCamer31()
    {
        switchCamera(3);
    }

    public void SwitchCamer41()
    {
        switchCamera(4);
    }

    /// <summary>
    /// Each plays the clip that Refresh registered from the AnimationClip field with the same
    /// number.
    /// </summary>
    public void PlayAnimation1()
    {
        playAnimation(1);
    }

    public void PlayAnimation2()
    {
        playAnimation(2);
    }

    public void PlayAnimation3()
    {
        playAnimation(3);
    }

    public void PlayAnimation4()
    {
        playAnimation(4);
    }

    /// <summary>
    /// The order matters. The old actor is raised back by 0.3 first, so the copy starts at the
    /// unlowered pose. Refresh then lowers the new actor if it has a Horse. For example, a local y
    /// that was lowered from 1.0 to 0.7 is restored to 1.0, copied, and lowered to 0.7 again. The
    /// prefab g must carry Unit and Animation components.
    /// </summary>
    public void SetActor(GameObject g)
    {
        GameObject go = (GameObject)GameObject.Instantiate(g);
        go.GetComponent<Unit>().enabled = false;
        if (loweredActor != null && loweredActor == Actor)
        {
            Vector3 lowered = Actor.transform.localPosition;
            Actor.transform.localPosition = new Vector3(lowered.x, lowered.y + 0.3f, lowered.z);
            loweredActor = null;
        }
        go.transform.position = Actor.transform.position;
        go.transform.rotation = Actor.transform.rotation;
        go.transform.localScale = Actor.transform.localScale;
        // Setting parent keeps the world position just copied, so the new actor takes the old
        // actor's place.
        go.transform.parent = this.gameObject.transform;
        GameObject oldgo = Actor.gameObject;
        // Destroy is deferred, so the old actor is detached first. Otherwise the
        // GetComponentsInChildren searches in Refresh would still find its components.
        oldgo.transform.parent = null;
        this.Actor = go.GetComponent<Animation>();
        GameObject.Destroy(oldgo);
        Refresh();
    }
    /// <summary>
    /// Exposed in the Inspector context menu so a cutscene can be shown and prepared outside play
    /// flow.
    /// </summary>
    [ContextMenu("Refresh")]
    public void DebugShow()
    {
        this.gameObject.SetActive(true);
        Refresh();
    }

    /// <summary>
    /// Does nothing when Actor is null. Clip registration and the Horse search use only the actor.
    /// The WeaponSlot, AttachedObject and SongController searches cover every child of this
    /// cutscene object. Each call adds another FakeUnit component.
    /// </summary>
    private void Refresh()
    {
        if (Actor != null)
        {
            if (AnimationClip1 != null)
            {
                Actor.AddClip(AnimationClip1, "Cut1");
            }

            if (AnimationClip2 != null)
            {
                Actor.AddClip(AnimationClip2, "Cut2");
            }

            if (AnimationClip3 != null)
            {
                Actor.AddClip(AnimationClip3, "Cut3");
            }

            if (AnimationClip4 != null)
            {
                Actor.AddClip(AnimationClip4, "Cut4");
            }

          if (IsNoWeapon)
            {
                WeaponSlot[] weapons = GetComponentsInChildren<WeaponSlot>();

                foreach (WeaponSlot s in weapons)
                {
                    s.gameObject.SetActive(false);
                }
            }

            Horse horse = Actor.transform.gameObject.GetComponentInChildren<Horse>();

            if (horse != null && loweredActor != Actor)
            {
                Vector3 position = Actor.transform.localPosition;
                Actor.transform.localPosition = new Vector3(position.x, position.y - 0.3f, position.z);
                loweredActor = Actor;
            }

            Actor.gameObject.AddComponent<FakeUnit>();
            // StopAll stops any other clip on the actor before "Cut1" starts.
            Actor.Play("Cut1", PlayMode.StopAll);
            AttachedObject[] attaches = GetComponentsInChildren<AttachedObject>();
            foreach (AttachedObject obj in attaches)
            {
                obj.Attach();
            }
            SongController[] songColtrollers = GetComponentsInChildren<SongController>();

            foreach (SongController song in songColtrollers)
            {
                song.gameObject.SetActive(false);
            }

        }

    }
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
