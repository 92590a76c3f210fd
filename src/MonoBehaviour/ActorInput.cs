/*
 * Polls the keyboard each frame and forwards it to the Actor: holding D or A steers, and D wins
 * when both are held.
 */
using System;
using UnityEngine;
public class ActorInput : MonoBehaviour
{
    public Actor actor;

    void Start()
    {

    }


    void Update()
    {
        if (KeyDown(KeyCode.D))
        {
            actor.Movedirection(1);
        }
        else if (KeyDown(KeyCode.A))
        {
            actor.Movedirection(-1);
        }
        else
            actor.Movedirection(0);

        // W and Z act once per press, not while held.
        if (Input.GetKeyDown(KeyCode.W))
        {
            actor.Jump();
        }
        if (Input.GetKeyDown(KeyCode.Z))
        {
            actor.Action();
        }
    }

    bool KeyDown(KeyCode kc)
    {
        return Input.GetKey(kc);
    }
}
