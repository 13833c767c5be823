/*
 * Declares add and release reference, recycle init and deinit, a Recyclable flag, and GetName.
 */
using UnityEngine;

namespace JallaTor.Data
{
    public interface IRecycleData
    {
        void AddRef();
        void ReleaseRef();
        void RecycleInit();
        void RecycleDeInit();
        bool Recyclable { get; }
        string GetName();
    }

}
