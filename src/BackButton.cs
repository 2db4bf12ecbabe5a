/*
 * Shows the home mesh in a LabController scene and the go-back mesh everywhere else, chosen once
 * at Start. Flip plays a flip animation on the go-back mesh when it has one.
 */
using UnityEngine;

[RequireComponent(typeof(UiButton))]
public class BackButton : MonoBehaviour {
    public MeshRenderer homeButton;
    public MeshRenderer goBackButton;
    
    public void Start () {
        bool isLab = GameManager.Instance.currentSceneController is LabController;
        homeButton.enabled = isLab;
        goBackButton.enabled = !isLab;
    }

    public void Flip()
    {
        Animation anim = goBackButton.GetComponent<Animation>();
        if (anim != null)
        {
            anim.Play("ButtonFlipAnimation");
        }
    }
}
