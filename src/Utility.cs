using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public static class Utility
{
    /// <summary>
    /// A full copy made by a round trip through the BinaryFormatter that GameController saves with,
    /// so the object and everything it holds must be serializable.
    /// </summary>
    public static T DeepClone<T>(this T obj)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(stream, obj);
            stream.Position = 0;
            return (T)bf.Deserialize(stream);
        }
    }

    /// <summary>
    /// Reads a colour written as 0xRRGGBBAA, so 0xFF0000FF is opaque red.
    /// </summary>
    public static Color UIntToColor(this uint color)
    {
        float r = ((color >> 24) & 0xFF) / 255f;
        float g = ((color >> 16) & 0xFF) / 255f;
        float b = ((color >> 8) & 0xFF) / 255f;
        float a = (color & 0xFF) / 255f;
        return new Color(r, g, b, a);
    }
}
