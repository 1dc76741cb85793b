/*
 * A serializable pair holding one value from each of two enum types, each field drawn with the
 * SearchableEnum attribute from MyBox.
 */
using System;
using MyBox;
using UnityEngine;

namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper
{
    [Serializable]
    public class SerializableEnumPair<T, K> where T : Enum where K : Enum
    {
        [SearchableEnum] public T enum1;
        [SearchableEnum] public K enum2;
    }
}
