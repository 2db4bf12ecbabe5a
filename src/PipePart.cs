/*
 * Records where a pipe piece sits relative to the midpoint of its two joints.
 */
using UnityEngine;

public class PipePart : UpdateManagedBehaviour, ILateTickable
{
    [System.NonSerialized] public Transform jointA;
    [System.NonSerialized] public Transform jointB;

    private Vector3 _positionOffsetFromMiddle;

    private Transform _transform;
    private Vector3 _basePosition;
    private Vector3 _baseDir;
    private Vector3 _baseUp;

    public void SetConstraints()
    {
        _transform = transform;
        _basePosition = _transform.position;
        // _basePosition has to be set before TryGetPos runs, because a missing joint falls back to
        // it.
        _positionOffsetFromMiddle = _transform.position - Vector3.Lerp(TryGetPos(jointA), TryGetPos(jointB), 0.5f);
    }

    private Vector3 TryGetPos(Transform tr)
    {
        if (tr)
            return tr.position;

        return _basePosition;
    }

    public void LateTick() {}

    protected override void Destroy() {}
}
