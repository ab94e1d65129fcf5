/*
 * Road marker that shows a text at a road position as three pooled TextMesh copies across the
 * road, at sideways offsets -4, 0 and 4 and height 3. Once the player passes it, Update makes it
 * follow with StickyText at scale 0.3 for StickyDuration seconds; after that it stays where it
 * was. Despawn returns the meshes to the Text pool. A later Spawn rebuilds them with the original
 * text at the current position.
 */
using System.Collections.Generic;
using UnityEngine;

public class AutobahnLabel
{
    private bool mSpawned = false;

    private float mPosition;
    private string mText;
    private List<TextMesh> meshes = new List<TextMesh>();

    public float StickyTime = 0.0f;
    public string StickyText = "NEW BEST!";
    public float StickyDuration = 3.0f;

    public bool Sticked = false;
    public bool StickToPlayer = true;

    public AutobahnLabel(float pos, string text)
    {
        mPosition = pos;
        mText = text;
    }

    public float Position
    {
        get { return mPosition; }
    }

    public string Text
    {
        get { return mText; }
    }

    public bool Spawned
    {
        get { return mSpawned; }
    }

    public void Spawn(AutobahnPart part, TextMesh prefab)
    {
        if (mSpawned)
        {
            return;
        }

        meshes.Add(part.SpawnText(prefab, mPosition, -4.0f, 3.0f, mText + " -"));
        meshes.Add(part.SpawnText(prefab, mPosition, 0.0f, 3.0f, "- " + mText + " -"));
        meshes.Add(part.SpawnText(prefab, mPosition, 4.0f, 3.0f, "- " + mText));

        mSpawned = true;
    }

    /// <summary>
    /// Marks the label as following and adds to its time. Position and text change only during the
    /// first StickyDuration seconds, and the text is rewritten every frame while meshes exist.
    /// </summary>
    public void Update(AutobahnPart part, float newPos)
    {
        Sticked = true;
        StickyTime += Time.deltaTime;

        if (StickyTime >= StickyDuration)
        {
            return;
        }

        mPosition = newPos;

        if (!mSpawned)
        {
            return;
        }

        UpdateText(StickyText, 0.3f);
        part.UpdateText(meshes[0], mPosition, -4.0f, 3.0f);
        part.UpdateText(meshes[1], mPosition, 0.0f, 3.0f);
        part.UpdateText(meshes[2], mPosition, 4.0f, 3.0f);
    }

    public void UpdateText(string text, float scale)
    {
        for (int i = 0; i < meshes.Count; i++)
        {
            TextMesh mesh = meshes[i];
            mesh.text = text;
            mesh.transform.localScale = Vector3.one * scale;
        }
    }

    public void Despawn()
    {
        if (!mSpawned)
        {
            return;
        }

        for (int i = 0; i < meshes.Count; i++)
        {
            TextMesh mesh = meshes[i];
            PoolManager.Pools["Text"].Despawn(mesh.transform);
        }

        meshes.Clear();

        mSpawned = false;
    }
}
