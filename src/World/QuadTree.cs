/*
 * Stores bounded objects in a quadtree over a two-dimensional plane, so region queries only visit
 * nodes that overlap the query. A leaf holds objects until an eleventh arrives, then splits into
 * four quadrants and pushes its contents down. Objects with extents are stored in every leaf they
 * overlap, while point objects go to exactly one leaf. Update moves objects whose centers have
 * left their leaf up to the nearest ancestor that contains them, and it collapses subtrees that
 * have thinned out. Query and AddDistinct drop the duplicates that spanning objects create.
 */
using System.Collections.Generic;
using Obbenor.Game.World;

namespace Obbenor.Game.World
{
  public class QuadTree<T> where T : IBoundedObject
  {
    /// <summary>
    /// A leaf that already holds this many objects splits on the next insert if it is large enough;
    /// otherwise it keeps growing past this count.
    /// </summary>
    public const int MaxObjectsPerLeaf = 10;
    /// <summary>
    /// Smallest x-extent a child may have; a leaf whose half extent would fall below it never
    /// splits.
    /// </summary>
    public const float MinBoundsSize = 1f;

    /// <summary>
    /// Per-child offset signs for x, where 1 means plus half an extent and 0 means minus. Together
    /// with childZBounds, index 0 is right-top, 1 right-bottom, 2 left-bottom and 3 left-top, which
    /// matches GetChildIndex.
    /// </summary>
    private static float[] childXBounds = new float[]
    {
      1f,
      1f,
      0f,
      0f
    };

    private static float[] childZBounds = new float[]
    {
      1f,
      0f,
      0f,
      1f
    };

    private List<T> objects;
    private List<QuadTree<T>> children;

    /// <summary>
    /// When false, Update does nothing, so objects are neither moved nor merged; every child
    /// inherits the flag.
    /// </summary>
    private bool performUpdates;

    public QuadTree(Bounds2 bounds, QuadTree<T> parent = null, bool performUpdates = true)
    {
      Bounds = bounds;
      Parent = parent;
      objects = new List<T>();
      this.performUpdates = performUpdates;
    }

    public Bounds2 Bounds
    {
      get;
      private set;
    }

    public QuadTree<T> Parent
    {
      get;
      private set;
    }

    public void Insert(T obj)
    {
      bool isLeaf = children == null;
      if (isLeaf)
      {
        bool isFull = objects.Count >= MaxObjectsPerLeaf;
        if (isFull)
        {
          // Only the x-extent is tested. With extents (1.5, 5), a child would have an x-extent of
          // 0.75, so the leaf stays unsplit.
          bool canSplit = Bounds.extents.x / 2f >= MinBoundsSize;
          if (canSplit)
          {
            this.children = new List<QuadTree<T>>(4);
            for (int i = 0; i < 4; i++)
            {
              Vec2 center = Bounds.center;
              // The term childXBounds*2-1 is +1 or -1. For a parent centered at (0,0) with extents
              // (8,8), child 0 gets center (4,4) and child 2 gets (-4,-4).
              center.x += (QuadTree<T>.childXBounds[i] * 2f - 1f) * Bounds.extents.x / 2f;
              center.y += (QuadTree<T>.childZBounds[i] * 2f - 1f) * Bounds.extents.y / 2f;
              // Bounds2 halves the size it is given, so passing the parent's extents gives each
              // child half the parent's extents, and the four siblings tile the parent exactly.
              Vec2 extents = Bounds.extents;
              children.Add(new QuadTree<T>(new Bounds2(center, extents), this, this.performUpdates));
            }
            // children is already set, so these calls take the non-leaf path below and reach the
            // new children. objects is cleared only afterwards, because this loop still reads it.
            for (int j = 0; j < objects.Count; j++)
            {
              Insert(objects[j]);
            }
            Insert(obj);
            this.objects.Clear();
            return;
          }
        }
        this.objects.Add(obj);
        return;
      }
      Bounds2 bounds = obj.GetBounds();
      // An object with nonzero extents is copied into every overlapping child, while a point goes
      // to the single child chosen by its center.
      bool hasExtents = bounds.extents != Vec2.zero;
      if (hasExtents)
      {
        for (int k = 0; k < children.Count; k++)
        {
          bool intersects = bounds.Intersects(children[k].Bounds);
          if (intersects)
          {
            children[k].Insert(obj);
          }
        }
      }
      else
      {
        children[GetChildIndex(bounds.center)].Insert(obj);
      }
    }

    /// <summary>
    /// Removal follows the object's current bounds, so it reaches only the leaves those bounds
    /// overlap, or for a point the leaf its current center selects. An object missing from a leaf
    /// is ignored.
    /// </summary>
    public void Remove(T obj)
    {
      bool isLeaf = children == null;
      if (isLeaf)
      {
        bool contains = objects.Contains(obj);
        if (contains)
        {
          objects.Remove(obj);
        }
      }
      else
      {
        Bounds2 bounds = obj.GetBounds();
        bool hasExtents = bounds.extents != Vec2.zero;
        if (hasExtents)
        {
          for (int i = 0; i < children.Count; i++)
          {
            bool intersects = bounds.Intersects(children[i].Bounds);
            if (intersects)
            {
              children[i].Remove(obj);
            }
          }
        }
        else
        {
          children[GetChildIndex(bounds.center)].Remove(obj);
        }
      }
    }

    public void Update()
    {
      bool skipUpdate = !this.performUpdates;
      if (!skipUpdate)
      {
        bool isLeaf = children == null;
        if (isLeaf)
        {
          for (int i = 0; i < objects.Count; i++)
          {
            T t = objects[i];
            Bounds2 bounds = t.GetBounds();
            bool outsideBounds = !Bounds.Contains(bounds.center);
            if (outsideBounds)
            {
              // This node is a leaf, so Remove takes the object straight out of objects.
              Remove(t);
              // Climbs to the first ancestor whose bounds contain the new center and inserts
              // there, which descends to the correct leaf. If no ancestor qualifies, or this leaf
              // is the root, the object is left out of the tree.
              for (QuadTree<T> quadTree = Parent; quadTree != null; quadTree = quadTree.Parent)
              {
                bool containsCenter = quadTree.Bounds.Contains(bounds.center);
                if (containsCenter)
                {
                  quadTree.Insert(t);
                  break;
                }
              }
            }
          }
        }
        else
        {
          // This count includes duplicates of objects that span several leaves. After the merge,
          // such an object appears once in objects.
          bool fewObjects = GetChildObjectCount() <= MaxObjectsPerLeaf;
          if (fewObjects)
          {
            List<T> merged = new List<T>();
            for (int j = 0; j < children.Count; j++)
            {
              children[j].GetChildObjects(merged);
            }
            // Collapses the whole subtree into this node in one step, even when descendants were
            // themselves split.
            AddDistinct(merged, this.objects);
            this.children = null;
          }
          else
          {
            // Children are updated only when no merge happens here, so a collapsed subtree is not
            // visited in the same call.
            for (int k = 0; k < children.Count; k++)
            {
              children[k].Update();
            }
          }
        }
      }
    }

    /// <summary>
    /// Counts every leaf entry, so an object stored in three leaves counts three times.
    /// </summary>
    public int GetChildObjectCount()
    {
      bool isLeaf = children == null;
      int result;
      if (isLeaf)
      {
        result = objects.Count;
      }
      else
      {
        int childObjectCount = 0;
        for (int i = 0; i < children.Count; i++)
        {
          childObjectCount += children[i].GetChildObjectCount();
        }
        result = childObjectCount;
      }
      return result;
    }

    /// <summary>
    /// Appends leaf contents without removing duplicates; the callers here pass the result through
    /// AddDistinct.
    /// </summary>
    public void GetChildObjects(List<T> listForChildObjects)
    {
      bool isLeaf = children == null;
      if (isLeaf)
      {
        listForChildObjects.AddRange(objects);
      }
      else
      {
        for (int i = 0; i < children.Count; i++)
        {
          children[i].GetChildObjects(listForChildObjects);
        }
      }
    }

    /// <summary>
    /// Appends to results and never clears it. Any node lying fully inside the query has all of its
    /// objects added without per-object intersection tests.
    /// </summary>
    public void Query(Bounds2 queryBounds, List<T> results)
    {
      bool coversAll = queryBounds.Contains(Bounds);
      if (coversAll)
      {
        List<T> found = new List<T>();
        GetChildObjects(found);
        AddDistinct(found, results);
      }
      else
      {
        bool isLeaf = this.children == null;
        if (isLeaf)
        {
          for (int i = 0; i < this.objects.Count; i++)
          {
            bool intersects = queryBounds.Intersects(this.objects[i].GetBounds());
            if (intersects)
            {
              // A point lives in only one leaf, so the tree cannot hand it over twice, and it
              // skips the linear Contains search.
              bool shouldAdd = this.objects[i].GetBounds().extents == Vec2.zero || !results.Contains(this.objects[i]);
              if (shouldAdd)
              {
                results.Add(this.objects[i]);
              }
            }
          }
        }
        else
        {
          for (int j = 0; j < this.children.Count; j++)
          {
            // Only children that overlap the query are visited.
            bool intersects = children[j].Bounds.Intersects(queryBounds);
            if (intersects)
            {
              children[j].Query(queryBounds, results);
            }
          }
        }
      }
    }

    /// <summary>
    /// Builds an indented text dump with two spaces per level. A leaf yields one "Leaf. Object
    /// count N" line, and an inner node yields one brace-wrapped block per child and no line of its
    /// own.
    /// </summary>
    public string GetDescription(int indentLevel = 0)
    {
      string indent = string.Empty;
      for (int i = 0; i < indentLevel; i++)
      {
        indent += "  ";
      }
      bool isLeaf = children == null;
      string result;
      if (isLeaf)
      {
        result = indent + "Leaf. Object count " + this.objects.Count;
      }
      else
      {
        string childDescriptions = string.Empty;
        for (int i = 0; i < children.Count; i++)
        {
          childDescriptions = string.Concat(new string[]
          {
            childDescriptions,
            indent,
            "{\n",
            indent,
            children[i].GetDescription(indentLevel + 1),
            "\n",
            indent,
            "}\n"
          });
        }
        result = childDescriptions;
      }
      return result;
    }

    /// <summary>
    /// Appends each source object to target, skipping objects with extents already in target.
    /// </summary>
    private static void AddDistinct(List<T> source, List<T> target)
    {
      for (int i = 0; i < source.Count; i++)
      {
        // Zero-extent objects skip the Contains search, because each one sits in a single leaf.
        bool shouldAdd = source[i].GetBounds().extents == Vec2.zero || !target.Contains(source[i]);
        if (shouldAdd)
        {
          target.Add(source[i]);
        }
      }
    }

    /// <summary>
    /// A point whose x equals the center goes to a left child. On the right side, a y equal to the
    /// center picks child 1, and on the left side it picks child 3.
    /// </summary>
    private int GetChildIndex(Vec2 posToCheck)
    {
      bool isRight = posToCheck.x > Bounds.center.x;
      int result;
      if (isRight)
      {
        bool isTop = posToCheck.y > Bounds.center.y;
        if (isTop)
        {
          result = 0;
        }
        else
        {
          result = 1;
        }
      }
      else
      {
        bool isBottom = posToCheck.y < Bounds.center.y;
        if (isBottom)
        {
          result = 2;
        }
        else
        {
          result = 3;
        }
      }
      return result;
    }
  }
}
