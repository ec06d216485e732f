/*
 * Fires the "show" trigger on the assigned Animator when Animate is called.
 */
using UnityEngine;

public class Intro : MonoBehaviour
{
    public Animator animator;

    public void Animate()
    {
        animator.SetTrigger("show");
    }
}
