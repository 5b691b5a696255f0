// Stand-in for Il2CppInterop's Il2CppStructArray<T>, the interop array that Unity calls take in
// an Il2Cpp game. Here it only wraps a managed array.
namespace Il2CppInterop.Runtime.InteropTypes.Arrays;

public sealed class Il2CppStructArray<T> where T : unmanaged
{
    readonly T[] _items;
    public Il2CppStructArray(T[] items) { _items = items; }
    public T[] ToArray() => (T[])_items.Clone();
    public static implicit operator Il2CppStructArray<T>(T[] items) => new(items);
}
