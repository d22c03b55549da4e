using System.IO;
using JsonFx.Json;

/// <summary>
/// The game data, loaded on first use from Assets/Data/text/<type name>.txt.
/// </summary>
public static class DataContainer<T> where T : class
{
    private static T data;

    public static T Data
    {
        get
        {
            if (data == null)
            {
                data = JsonReader.Deserialize<T>(JsonFileSystem.Read(typeof(T).Name));
                global::Data.Root root = data as global::Data.Root;
                if (root != null)
                {
                    root.LoadContext();
                }
            }
            return data;
        }
        // Null drops the loaded data, so the next use loads it again.
        set { data = value; }
    }
}

public static class DataContainer
{
    public static global::Data.Root Data
    {
        get { return DataContainer<global::Data.Root>.Data; }
    }
}

public static class JsonFileSystem
{
    public static string Read(string name)
    {
        string path = "Assets/Data/text/" + name + ".txt";
        if (!File.Exists(path))
        {
            throw new FileNotFoundException("No data file " + path, path);
        }
        return File.ReadAllText(path);
    }
}
