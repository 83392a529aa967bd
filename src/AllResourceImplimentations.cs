/*
 * Finds every GameObject that Resources.FindObjectsOfTypeAll reports, including inactive ones and
 * assets, and returns each one's T component. The implicit conversion lets an instance stand
 * wherever a List<T> is expected.
 */
using UnityEngine;
using System.Collections.Generic;
public class AllResourceImplimentations<T> where  T:Component
{
    List<T> _Objects = null;
    public List<T> Objects
    {
        get
        {
            // The list is rebuilt on every read, so each access rescans all objects.
            _Objects = new List<T>();
            GameObject[] objects = (GameObject[])Resources.FindObjectsOfTypeAll(typeof(GameObject));
            foreach (GameObject o in objects)
                if (o.GetComponent<T>())
                    _Objects.Add(o.GetComponent<T>());
            return _Objects;
        }
    }

    public void Reset()
    {
        _Objects = null;
    }

    public static implicit operator List<T>(AllResourceImplimentations<T> t)
    {
        return t.Objects;
    }
}
