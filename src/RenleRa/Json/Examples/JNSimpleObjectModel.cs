/*
 * Defines a plain data model and a subclass for serializer examples, plus three Json.NET
 * converters that write Unity Vector2, Vector3 and Vector4 values as JSON objects of named float
 * components. The converters only write. Each one reports CanRead as false, so Json.NET reads
 * those types without it. In CanConvert, each one claims only its exact vector type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RenleRa.Json.Examples
{

    public class JNSimpleObjectModel
    {
        public int IntValue { get; set; }
        public float FloatValue { get; set; }
        public string StringValue { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null unless set, and a null list serializes as JSON null
        /// by default.
        /// </summary>
        public List<int> IntList { get; set; }
        public JNObjectType ObjectType { get; set; }
    }

    /// <summary>
    /// Adds one string property to the base model, so a serialized instance holds the base
    /// properties plus SubClassStringValue.
    /// </summary>
    public class JNSubClassModel : JNSimpleObjectModel
    {
        public string SubClassStringValue { get; set; }
    }
}

// Custom write-only JsonConverters for Vector2, Vector3 and Vector4
#region Vectors Custom JsonConverter

public class Vector2Converter : Newtonsoft.Json.JsonConverter
{
    public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
    {
        // Unboxes the value, so the cast throws for anything other than a boxed Vector2.
        Vector2 v2 = (Vector2)value;

        writer.WriteStartObject();

        writer.WritePropertyName("x");
        writer.WriteValue(v2.x);

        writer.WritePropertyName("y");
        writer.WriteValue(v2.y);

        writer.WriteEndObject();
    }

    public override bool CanConvert(System.Type objectType)
    {
        // Matches Vector2 only; Vector3 and Vector4 go to their own converters if those are
        // registered.
        return objectType == typeof(Vector2);
    }

    public override object ReadJson(Newtonsoft.Json.JsonReader reader, System.Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
    {
        throw new System.NotImplementedException("Unnecessary because CanRead is false. The type will skip the converter.");
    }

    /// <summary>
    /// False makes Json.NET skip this converter when reading, so the serializer never reaches
    /// ReadJson and reads a Vector2 with its default handling.
    /// </summary>
    public override bool CanRead
    {
        get { return false; }
    }
}

public class Vector3Converter : Newtonsoft.Json.JsonConverter
{
    public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
    {
        Vector3 v3 = (Vector3)value;

        writer.WriteStartObject();

        writer.WritePropertyName("x");
        writer.WriteValue(v3.x);

        writer.WritePropertyName("y");
        writer.WriteValue(v3.y);

        writer.WritePropertyName("z");
        writer.WriteValue(v3.z);

        writer.WriteEndObject();
    }

    public override bool CanConvert(System.Type objectType)
    {
        return objectType == typeof(Vector3);
    }

    public override object ReadJson(Newtonsoft.Json.JsonReader reader, System.Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
    {
        throw new System.NotImplementedException("Unnecessary because CanRead is false. The type will skip the converter.");
    }

    public override bool CanRead
    {
        get { return false; }
    }
}

public class Vector4Converter : Newtonsoft.Json.JsonConverter
{
    public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
    {
        Vector4 v4 = (Vector4)value;

        writer.WriteStartObject();

        // Writes w first, so the properties come out as w, x, y, z rather than in component order
        // x, y, z, w.
        writer.WritePropertyName("w");
        writer.WriteValue(v4.w);

        writer.WritePropertyName("x");
        writer.WriteValue(v4.x);

        writer.WritePropertyName("y");
        writer.WriteValue(v4.y);

        writer.WritePropertyName("z");
        writer.WriteValue(v4.z);

        writer.WriteEndObject();
    }

    public override bool CanConvert(System.Type objectType)
    {
        return objectType == typeof(Vector4);
    }

    public override object ReadJson(Newtonsoft.Json.JsonReader reader, System.Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
    {
        throw new System.NotImplementedException("Unnecessary because CanRead is false. The type will skip the converter.");
    }

    public override bool CanRead
    {
        get { return false; }
    }
}

#endregion
