/*
 * Represents one pooled road segment, either straight or a circular arc, and converts between a
 * distance along the road plus a lane value and world positions and rotations. Init sets the
 * segment's pose and caches a world-to-local matrix, and Reset clears the per-use state so the
 * object can be reused. GetCarPosition and GetCarRotation map distance to world space, and
 * GetBahnPosition maps a world point back. The camera, text and collectable helpers build on
 * these. Spawned collectables are tracked so DespawnCollectables can return them to their pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class AutobahnPart : IReusable
{
    public static readonly float LaneWidth = 3.65f;

    private int mId;
    private float mStart;
    private float mLength;
    private Vector3 mStartPos;
    private Quaternion mRotation;
    private GameObject mObject;
    private Matrix4x4 mTransform;
    private Matrix4x4 mInvTransform;
    public bool curved = false;
    public bool dummy = false;
    public float curveDegree;
    public float centerHeight = 0.75f;
    public bool isOpen = false;
    private float mCenterOffset;

    public AutobahnPart Prev = null;
    public AutobahnPart Next = null;
    private List<Collectable> mCollectables = new List<Collectable>();

    public bool Removed = false;

    public AutobahnPart()
    {
    }

    public void Init(int id, float start, float len, Vector3 startPos, Quaternion rotation, GameObject obj)
    {
        mId = id;
        mStart = start;
        mLength = len;
        mStartPos = startPos;
        mRotation = rotation;
        mObject = obj;
        // Distance from the object's position to the start point. It is added to local z in
        // GetBahnPosition and GetCarSteering and subtracted in the straight branch of
        // GetCarPosition, so that local z counts from the segment start.
        mCenterOffset = (obj.transform.position - startPos).magnitude;
        // Built from the object's position but the segment rotation at unit scale. The cached
        // inverse turns world points into segment-local ones.
        mTransform = Matrix4x4.TRS(obj.transform.position, rotation, Vector3.one);
        mInvTransform = mTransform.inverse;
        Removed = false;
    }

    public void Reset()
    {
        // Removed and Id are left untouched here; Init resets Removed.
        mCollectables.Clear();
        curved = false;
        dummy = false;
        curveDegree = 0f;
        centerHeight = 0.75f;
        isOpen = false;
        mObject = null;
        Prev = null;
        Next = null;
    }

    public int Id
    {
        get { return mId; }
    }

    public float Start
    {
        get { return mStart; }
    }

    public float Length
    {
        get { return mLength; }
    }

    public UnityEngine.Vector3 StartPos
    {
        get { return mStartPos; }
    }

    public Quaternion Rotation
    {
        get { return mRotation; }
    }

    public GameObject Object
    {
        get { return mObject; }
    }

    /*
     * Convert car position in this part coordinate system to absolute position
     */
    public float GetBahnPosition(Vector3 pos, out float relX)
    {
        var lpos = mInvTransform.MultiplyPoint(pos);
        lpos.z += mCenterOffset;

        float result;
        if (curved)
        {
            // Arc radius from arc length = r × angle in radians, signed by the curve direction.
            // For example, length 100 and 90 degrees give r ≈ 63.66.
            var r = 2f / Mathf.PI / curveDegree * 90f * mLength;

            var theta = Mathf.Atan2(lpos.z, Mathf.Abs(r - lpos.x));
            // The swept angle as a fraction of the whole arc scales Length. For example, 45° swept
            // of a 90° arc gives Start + Length/2.
            result = mStart + mLength * (theta / (Mathf.Abs(curveDegree) * Mathf.Deg2Rad));
            // Lateral offset is the radius minus the distance from the arc centre, flipped for
            // curves in the negative direction.
            relX = (Mathf.Abs(r) - new Vector2(lpos.z, r - lpos.x).magnitude) * Mathf.Sign(curveDegree);
        }
        else
        {
            result = Start + lpos.z;
            relX = lpos.x;
        }

        return result;
    }

    public float GetRelPosX(float lane)
    {
        float localPos;
        float halfWidth = 4.85f;
        // Lane values strictly between -1 and 1 scale linearly up to ±4.85. Beyond that, each
        // extra lane adds LaneWidth. For example, lane 2 gives 8.5, lane -1.5 gives -6.675 and
        // lane 0.5 gives 2.425.
        if (lane <= -1)
            localPos = -halfWidth - (-1f - lane) * LaneWidth;
        else if (lane < 1)
            localPos = lane * halfWidth;
        else
            localPos = halfWidth + (lane - 1f) * LaneWidth;
        return localPos;
    }

    /*
     * Convert absolute position to car position in this part
     */
    public UnityEngine.Vector3 GetCarPosition(float pos, float lane)
    {
        // A reset part has no object, so the origin is returned.
        if (Object == null)
            return Vector3.zero;

        float localPos = GetRelPosX(lane);

        if (curved)
        {
            // Subtracting the lateral offset from the radius keeps each lane parallel to the
            // centre line through the curve.
            var r = 2f / Mathf.PI / curveDegree * 90f * mLength - localPos;

            var theta = (pos - mStart) / mLength * curveDegree * Mathf.Deg2Rad;
            // At theta 0 this gives (localPos, 0, 0) from the start point, and the point then
            // sweeps around the arc centre.
            return mStartPos + mRotation * new Vector3((1f - Mathf.Cos(theta)) * r + localPos, 0f, Mathf.Sin(theta) * r);

        }
        else if (dummy)
            return mStartPos + mRotation * new Vector3(localPos, 0f, pos - mStart);
        else
        {
            // Non-dummy straight parts measure from the object's centre, so the start offset is
            // removed from the distance.
            var z = pos - mStart - mCenterOffset;
            return mObject.transform.position + mRotation * new Vector3(localPos, 0f, z);
        }
    }

    public float GetCarSteering(float L, UnityEngine.Vector3 pos)
    {
        if (curved)
        {
            var lpos = mInvTransform.MultiplyPoint(pos);
            lpos.z += mCenterOffset;

            var r = 2f / Mathf.PI / curveDegree * 90f * mLength;
            var rr = (new Vector2(lpos.x, lpos.z) - new Vector2(r, 0f)).magnitude * Mathf.Sign(curveDegree);

            // Returns the steering angle for wheelbase L and signed turning radius rr. Mathf.Asin
            // yields NaN when |L| exceeds |rr|.
            return Mathf.Asin(L / rr) * Mathf.Rad2Deg;
        }
        else
            return 0f;
    }

    /*
     * Returns car rotation for position in this part's coordinate system
     */
    public Quaternion GetCarRotation(float pos)
    {
        if (curved)
        {
            // Yaw grows linearly along the arc. For example, halfway along a 90° curve it is 45°.
            var turnAngle = (pos - mStart) / mLength * curveDegree;
            return mRotation * Quaternion.Euler(0f, turnAngle, 0f);
        }
        else
            return mRotation;
    }

    public Vector3 GetCarDirection(float pos)
    {
        return GetCarRotation(pos) * Vector3.forward;
    }

    public void UpdateCamera(GameObject camera, Vector3 carPos, float pos, float lane, bool setRotation)
    {
        if (camera == null)
            return;

        var rotation = GetCarRotation(pos);

        // The camera sits 8 units up and 8.5 behind along the road direction, pitched down 33°
        // when rotation is applied.
        camera.transform.position = carPos + rotation * new Vector3(0f, 8f, -8.5f);
        if (setRotation)
            camera.transform.rotation = rotation * Quaternion.Euler(33.0f, 0.0f, 0.0f);
    }

    public TextMesh SpawnText(TextMesh prefab, float pos, float lane, float vOff, string text)
    {
        var carPos = GetCarPosition(pos, lane);
        carPos.y += vOff;

        var mesh = PoolManager.Pools["Text"].Spawn(prefab.transform, carPos, GetCarRotation(pos)).GetComponent<TextMesh>();
        mesh.text = text;
        return mesh;
    }

    public void UpdateText(TextMesh mesh, float pos, float lane, float vOff)
    {
        var carPos = GetCarPosition(pos, lane);
        carPos.y += vOff;

        var trans = mesh.transform;
        trans.position = carPos;
        trans.rotation = GetCarRotation(pos);
    }

    public Collectable SpawnCollectable(Collectable prefab, float pos, Lane l)
    {
        // Parts marked Removed spawn nothing.
        if (Removed)
            return null;

        var laneId = l != null ? l.LaneId : 0;
        var carPos = GetCarPosition(pos, laneId);
        var carRot = GetCarRotation(pos);
        // Height comes from the prefab, not from the road.
        carPos.y = prefab.transform.position.y;

        var collectable = Autobahn.Instance.CollectablesPool.Spawn(prefab.transform, carPos, carRot).GetComponent<Collectable>();
        mCollectables.Add(collectable);

        Lane.Entry<Collectable> laneEntry = null;
        if (l != null)
        {
            laneEntry = l.Collectables.SpawnEntry();
            // The lane entry is centred on pos and spans the collectable's length.
            laneEntry.Init(l, pos - collectable.length * 0.5f, collectable.length, collectable);
            l.Collectables.Insert(laneEntry);
        }

        collectable.Init(this, laneEntry);

        return collectable;
    }

    public void RemoveCollectable(Collectable c)
    {
        mCollectables.Remove(c);
    }

    public void DespawnCollectables()
    {
        var pool = Autobahn.Instance.CollectablesPool;
        for (var i = 0; i < mCollectables.Count; ++i)
        {
            var c = mCollectables[i];
            // Each collectable is released from this part before being returned to the pool, and
            // the list is cleared after the loop.
            c.ReleaseFromPart();
            pool.Despawn(c.transform);
        }
        mCollectables.Clear();
    }
}
