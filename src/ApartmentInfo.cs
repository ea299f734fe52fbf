/*
 * Holds one apartment's layout data as public string fields and offers two text views: a readable
 * dump of path, type, style, room names and room groups, and a JSON string of every field built
 * through MiniJSON. The two views cover different fields: ToString leaves out the area, markers,
 * room areas, separator, windows and doors.
 */
using System.Collections.Generic;
using System.Text;

public class ApartmentInfo
{
    public string ApartmentArea;
    public string[] RoomNames;
    public string OriginalPath;
    public string ApartmentType;
    public string ApartmentStyle;
    public string[][] MarkerInfos;
    public string[] roomAreas;
    public string Separator;
    public string[] RoomGroups;
    public string[][] Windows;
    public string[][] Doors;

    /// <summary>
    /// Each name or group is followed by " | ", so the line ends with a trailing separator; a null
    /// array drops its whole line, while an empty array still prints the label.
    /// </summary>
    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.AppendLine("OriginalPath: " + OriginalPath);
        sb.AppendLine("ApartmentType: " + ApartmentType);
        sb.AppendLine("ApartmentStyle: " + ApartmentStyle);
        if (RoomNames != null)
        {
            sb.Append("RoomNames: ");
            foreach (var roomName in RoomNames)
            {
                sb.Append(roomName + " | ");
            }
            sb.AppendLine();
        }
        if (RoomGroups != null)
        {
            sb.Append("RoomGroups: ");
            foreach (var roomGroup in RoomGroups)
            {
                sb.Append(roomGroup + " | ");
            }
            sb.AppendLine();
        }
        return sb.ToString();
    }

    /// <summary>
    /// Keys match the field names exactly, including the lowercase roomAreas, so anything reading
    /// this JSON must use that spelling.
    /// </summary>
    public string ToMiniJsonString()
    {
        var dict = new Dictionary<string, object>();
        dict["ApartmentArea"] = ApartmentArea;
        dict["RoomNames"] = RoomNames;
        dict["OriginalPath"] = OriginalPath;
        dict["ApartmentType"] = ApartmentType;
        dict["ApartmentStyle"] = ApartmentStyle;
        dict["MarkerInfos"] = MarkerInfos;
        dict["roomAreas"] = roomAreas;
        dict["Separator"] = Separator;
        dict["RoomGroups"] = RoomGroups;
        dict["Windows"] = Windows;
        dict["Doors"] = Doors;
        string json = MiniJSON.Json.Serialize(dict);
        return json;
    }
}
