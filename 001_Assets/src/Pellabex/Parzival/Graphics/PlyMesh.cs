/*
 * Reads an ASCII PLY file into a Unity Mesh with per-vertex colors. The header is read by line
 * position, not by keyword. Counts must sit on the fifth and thirteenth lines, followed by two
 * more header lines. Then comes one line per vertex as x y z r g b a, and one per face starting
 * with its index count.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Pellabex.Parzival.Graphics
{
    public static class PlyMeshParser
    {
        public static Mesh Parse(string path)
        {
            var mesh = new Mesh();
                
            var streamReader = new StreamReader(path);

            SkipLines(streamReader, 4);

            // The count is the third space-separated token; for example, "element vertex 8" gives
            // 8.
            var vertexCount = GetCount(streamReader.ReadLine());

            SkipLines(streamReader, 7);

            var facesCount = GetCount(streamReader.ReadLine());

            // Skip X Y Z R G B A headers
            streamReader.ReadLine();
            // Skip end_header
            streamReader.ReadLine();
                
            var vertexPositions = new Vector3[vertexCount];
            var colors = new Color32[vertexCount];
            for (int i = 0; i < vertexCount; i++)
            {
                var line = streamReader.ReadLine();
                vertexPositions[i] = GetVertex(line);
                colors[i] = GetColor(line);
            }

            var triangleList = new int[facesCount * 3];
            for (int i = 0; i < facesCount; i++)
            {
                int offset = i * 3;

                var readLine = streamReader.ReadLine();
                var values = readLine.Split(' ');
                // values[0] holds the face's index count and is skipped. Only the first three
                // indices are read, so faces must be triangles.
                int v1 = Convert.ToInt32(values[1]);
                int v2 = Convert.ToInt32(values[2]);
                int v3 = Convert.ToInt32(values[3]);
                
                triangleList[offset] = v1;
                triangleList[offset + 1] = v2;
                triangleList[offset + 2] = v3;
            }

            streamReader.Close();

            // Vertices are assigned before colors and triangles, so the color array and the
            // indices are checked against an existing vertex count.
            mesh.vertices = vertexPositions;
            mesh.colors32 = colors;
            mesh.triangles = triangleList;

            return mesh;
        }

        private static void SkipLines(StreamReader streamReader, int count)
        {
            for (int i = 0; i < count; i++)
            {
                streamReader.ReadLine();
            }
        }

        private static Color32 GetColor(string readLine)
        {
            var values = readLine.Split(' ');
            // Color bytes are parsed without a culture and must each be in 0..255.
            return new Color32(
                Convert.ToByte(values[3]),
                Convert.ToByte(values[4]),
                Convert.ToByte(values[5]),
                Convert.ToByte(values[6]));
        }

        private static Vector3 GetVertex(string readLine)
        {
            var values = readLine.Split(' ');
            // Parsed with the invariant culture, so a dot decimal separator works in any locale.
            // Tokens are split on single spaces, so repeated spaces shift the indices.
            return new Vector3(
                Convert.ToSingle(values[0], CultureInfo.InvariantCulture),
                Convert.ToSingle(values[1], CultureInfo.InvariantCulture),
                Convert.ToSingle(values[2], CultureInfo.InvariantCulture));
        }

        private static int GetCount(string readLine)
        {
            return Convert.ToInt32(readLine.Split(' ')[2]);
        }
    }
}
