/*
 * Parses room layout grids from text rows and stores them by ID. Rows from Game.EnemyTeam.Layouts
 * come first, followed by the SpecialRoomLayouts and RoomLayouts CSV rows. An "id" row opens a
 * layout, and the following rows form its grid, which CreateZones turns into player cells,
 * markers, corners, zones and precomputed object places. A fixed reference layout is added last
 * under ID "-1".
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace DataLoaders
{
  public static class RoomLayouts
  {
    private static M_RoomLayouts model;

    public static void Load()
    {
      model = Global.Root.data.roomLayouts = new M_RoomLayouts();

      string[] layoutRows = Loader.csvData["RoomLayouts"].Split('\n');
      string[] specialRows = Loader.csvData["SpecialRoomLayouts"].Split('\n');
      int i;
      JArray rowsType = (JArray) Loader.data["Game"]["EnemyTeam"]["Layouts"];
      string[] allRows = new string[layoutRows.Length + specialRows.Length + rowsType.Count];
      for (i = 0 ; i < rowsType.Count ; i++) 
      {
        allRows[i] = rowsType[i].Value<string>();
      }
      for ( ; i < specialRows.Length + rowsType.Count; i++) 
      {
        allRows[i] = specialRows[i - rowsType.Count];
      }
      for ( ; i < layoutRows.Length + specialRows.Length + rowsType.Count ; i++) 
      {
        allRows[i] = layoutRows[i - specialRows.Length - rowsType.Count];
      }
      i = 0;
      M_RoomLayout layout = null;
      List<string[]> zoneData = ListPool<string[]>.Claim(16);
      // Scanning stops at the first row that starts with '-', so all later rows are ignored; blank
      // rows are skipped.
      while (i < allRows.Length && (allRows[i].Length == 0 || allRows[i][0] != '-'))
      {
        if (!string.IsNullOrWhiteSpace(allRows[i]))
        {
          string[] row = allRows[i].Split(',');
          if (row[0].ToLowerInvariant() == "id")
          {
            // A layout's grid is built only when the next "id" row or the end of the rows is
            // reached. Rows seen before the first "id" row are cleared and never used.
            if (layout != null)
            {
              CreateZones(layout, zoneData);
            }

            // The id row holds the ID in column 1 and the type in column 3; a blank type gives 0.
            layout = new M_RoomLayout
            {
              ID = row[1],
              type = string.IsNullOrWhiteSpace(row[3]) ? 0 : int.Parse(row[3])
            };
            zoneData.Clear();
            model.layouts.Add(layout.ID, layout);
          }
          else
          {
            zoneData.Add(row);
          }
        }

        ++i;
      }

      CreateZones(layout, zoneData);
      ListPool<string[]>.Release(zoneData);

      CreateReferenceLayout();
    }

    private static void CreateZones(M_RoomLayout layout, List<string[]> rows)
    {
      // Width comes from the first grid row's cell count, so every row must have at least that
      // many cells.
      int width = layout.width = rows[0].Length;
      int height = layout.height = rows.Count;

      for (int row = 0; row < height; row++)
      {
        for (int j = 0; j < width; j++)
        {
          string zoneString = rows[row][j].Trim();
          // A cell can hold several markers separated by ':'. For example, "p:A" at column 2 of
          // row 1 makes (2,1) both a player cell and a cell of zone A.
          string[] elementNames = zoneString.Split(':');
          foreach (string elementName in elementNames)
          {
            string elementNameCopy = elementName.Trim();
            if (elementNameCopy == string.Empty)
              continue;

            if (elementNameCopy == "p")
            {
              layout.playerCells.Add(new Vector2Int(j, row));
              // The first player cell in row-major order becomes topLeftCorner, while repeated s,
              // n or t markers keep the last position.
              if (layout.playerCells.Count == 1)
              {
                layout.topLeftCorner = new Vector2Int(j, row);
              }
              continue;
            }
            else if (elementNameCopy == "s")
            {
              layout.sacrificialPit = new Vector2Int(j, row);
              continue;
            }
            else if (elementNameCopy == "n")
            {
              layout.shrinePosition = new Vector2Int(j, row);
              continue;
            }
            else if (elementNameCopy == "t")
            {
              layout.pipesPosition = new Vector2Int(j, row);
              continue;
            }
            else if (int.TryParse(elementNameCopy, out int number))
            {
              // number is a corner
              layout.corners.Add(new Vector3Int(j, row, number - 1));
            }
            else
            {
              // Any marker that is not p, s, n, t or an integer names a zone. Integers instead
              // become corners, with the number minus 1 stored in z.
              M_RoomLayout.Zone zone;
              layout.zones.TryGetValue(elementNameCopy, out zone);

              if (zone == null)
              {
                zone = new M_RoomLayout.Zone();
                layout.zones.Add(elementNameCopy, zone);
              }

              zone.cells.Add(new Vector2Int(j, row));
            }
          }
        }
      }

      foreach (M_RoomLayout.Zone zone in layout.zones.Values)
      {
        // For each size, cells are scanned in stored order. A cell becomes a place when the
        // size-by-size square extending right and down from it lies inside the zone and the cell
        // is not covered by an earlier accepted square. For example, a 2x2 zone at (0,0)-(1,1)
        // gives 4 places of size 1, one of size 2 and none of size 3.
        for (int size = 1; size <= 3; size++)
        {
          zone.places[size - 1] = new List<Vector2Int>();
          HashSet<Vector2Int> positions = HashSetPool<Vector2Int>.Claim();
          Vector2Int[] array = new Vector2Int[size * size];
          for (int i = 0; i < zone.cells.Count; i++)
          {
            Vector2Int position = zone.cells[i];
            if (!positions.Contains(position))
            {
              bool allowSpawn = true;
              // we will place an (size * size) obstacle here
              for (int x = 0; x < size; x++)
              {
                for (int y = 0; y < size; y++)
                {
                  Vector2Int offsetPos = new Vector2Int(position.x + x, position.y + y);
                  if (!zone.cells.Contains(offsetPos))
                  {
                    allowSpawn = false;
                  }

                  array[y * size + x] = offsetPos;
                }
              }

              if (allowSpawn)
              {
                for (int j = 0; j < array.Length; j++)
                {
                  positions.Add(array[j]);
                }

                zone.places[size - 1].Add(position);
              }
            }
          }
          HashSetPool<Vector2Int>.Release(positions);
        }
      }
    }

    private static void CreateReferenceLayout()
    {
      // The reference layout has 7x7 player cells from (1,1) to (7,7), a pit at (8,1) outside
      // them, and corners numbered 0 to 3. Because it is added last, a CSV layout with ID "-1"
      // makes this Add throw.
      M_RoomLayout layout = new M_RoomLayout
      {
        ID = "-1",
        width = 8,
        height = 8,
      };

      layout.topLeftCorner = Vector2Int.one;
      layout.sacrificialPit = new Vector2Int(8, 1);

      for (int x = 1; x < 8; x++)
      {
        for (int y = 1; y < 8; y++)
        {
          layout.playerCells.Add(new Vector2Int(x, y));
        }
      }

      layout.corners.Add(new Vector3Int(1, 1, 0)); // top left 
      layout.corners.Add(new Vector3Int(7, 1, 1)); // top right
      layout.corners.Add(new Vector3Int(1, 7, 2)); // bottom left
      layout.corners.Add(new Vector3Int(7, 7, 3)); // bottom right

      model.layouts.Add(layout.ID, layout);
    }
  }
}
