/*
 * Moves a skinned rope mesh so its bones follow the rope's verlet points. LateSetup needs
 * rootTrans to have at least as many children as there are points. It pushes the extra bones 55
 * units left and bone 0 55 units right. LateTick copies the positions of points 1 onward to the
 * bones with the same index and leaves bone 0 where it is.
 */
using UnityEngine;

public class CrossBreedSelectorRopeMesh : UpdateManagedBehaviour, ILateSetuppable, ILateTickable
{
    public CrossBreedSelectorRope rope;
    public Transform rootTrans;

    private Transform[] _bones;

    public void LateSetup()
    {
        _bones = new Transform[rootTrans.childCount];

        int startIndex = rope._verletPoints.Count;

        for (int i = 0; i < _bones.Length; i++)
        {
            _bones[i] = rootTrans.GetChild(i);

            if (i >= startIndex)
            {
                _bones[i].Translate(Vector3.left * 55f);
            }
        }

        _bones[0].Translate(Vector3.right * 55f);
    }

    public void LateTick()
    {
        for (int i = 1, count = rope._verletPoints.Count; i < count; i++)
        {
            _bones[i].position = rope._verletPoints[i].trans.position;
        }
    }

    protected override void Destroy() {}
}
