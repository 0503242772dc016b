// Stand-in for Easy Save 3: each key is kept as JSON in a file, the one a path names, else the player's default save file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using UnityEngine;

public static class ES3
{
    static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true, Converters = { new ClipConverter() } };

    public static void Save<T>(string key, T value) => Save(key, value, null);

    public static void Save<T>(string key, T value, string filePath)
    {
        var file = FilePath(filePath);
        var data = Read(file);
        // The value is stored as plain JSON of its public fields and properties, without the type
        // entry ES3 writes beside each value, so it loads only as the type the caller asks for.
        data[key] = JsonSerializer.SerializeToNode(value, Options);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, data.ToJsonString());
    }

    public static T Load<T>(string key, T defaultValue) => Load(key, null, defaultValue, false);

    public static T Load<T>(string key, string filePath) => Load(key, filePath, default(T), true);

    public static T Load<T>(string key, string filePath, T defaultValue) => Load(key, filePath, defaultValue, false);

    static T Load<T>(string key, string filePath, T defaultValue, bool required)
    {
        if (Read(FilePath(filePath)).TryGetPropertyValue(key, out var node))
        {
            return node.Deserialize<T>(Options);
        }
        return required ? throw new KeyNotFoundException("Key \"" + key + "\" was not found in " + FilePath(filePath)) : defaultValue;
    }

    static string FilePath(string filePath) => Path.GetFullPath(filePath ?? Path.Combine(UnityStandIn.Engine.DataDir, "SaveFile.es3"));

    static JsonObject Read(string file) => File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsObject() : new JsonObject();

    // An AudioClip is kept with its samples.
    class ClipConverter : JsonConverter<AudioClip>
    {
        record Clip(int Channels, int Frequency, float[] Data);

        public override AudioClip Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var data = JsonSerializer.Deserialize<Clip>(ref reader, options);
            var clip = AudioClip.Create("", data.Data.Length / data.Channels, data.Channels, data.Frequency, false);
            clip.SetData(data.Data, 0);
            return clip;
        }

        public override void Write(Utf8JsonWriter writer, AudioClip value, JsonSerializerOptions options) =>
            JsonSerializer.Serialize(writer, new Clip(value.Channels, value.Frequency, value.Data), options);
    }
}
