/*
 * Holds a ship's layout and stats as a ScriptableObject asset. The layout is a row-major array of
 * module flags, width by height, in which any value above zero is an occupied cell. IsValid reads
 * it with bounds checks, and size and GetMinSize count occupied cells. BuildCollisionPointList
 * turns the outline into a polygon by making directed boundary edges, chaining them end to start,
 * and walking the loop. GetModuleColor maps flag combinations to a display color.
 */
using UnityEngine;
using System.Collections.Generic;
namespace Data
{
    public class Blueprint : ScriptableObject
    {
        public int width = 1;
        public int height = 1;

        /// <summary>
        /// Cell (x, y) is at index x + y * width; every reader here assumes the length equals width
        /// * height.
        /// </summary>
        public ModuleTypes[] grid = new ModuleTypes[1];

        public Blueprint supportShip;
        public int supportShipCount;

        public float baseMovementSpeed;
        public float baseTurnSpeed;
        public int cost;

        public string bpName;
        public string bpDescription;

        public int requiredLevel;
        public int tier;

        public enum ShipCategory
        {
            Fighter,
            Corvette,
            Frigate,
            Cruiser,
            Battleship,
            Carrier,
            Supercarrier,
            Hidden
        }

        public ShipCategory category;

        public int repairTime;

        public int minRating = 0;
        public int maxRating = -1;
        public int xpReward;
        public int softReward;
        public int repairCost;
        public int hardCost;
        public int hardReward;
        public int rerollCost;

        public AudioClip engineLoopAudioClip;
        public float sellChance;
        public int durability;
        public int shipAttack;
        public int shipDefense;
        public int ffaPriceExtra;
        public Sprite icon;


        public List<Vector2> engineGlowPositions = new List<Vector2>();
        public float engineGlowScale = 1.0f;

        /// <summary>
        /// Each flag lights one channel, so combinations mix: External|Internal gives (1,0,1) and
        /// Internal|Engine gives (0,1,1). Alpha is always 1.
        /// </summary>
        public static Color GetModuleColor(ModuleTypes typeflags){
            Color col = new Color(0f, 0f, 0f, 1f);
            if ((typeflags & ModuleTypes.External) > 0)
            {
                col.r = 1.0f;
            }
            if ((typeflags & ModuleTypes.Internal) > 0)
            {
                col.b = 1.0f;
            }
            if ((typeflags & ModuleTypes.Engine) > 0)
            {
                col.g = 1.0f;
            }
            return col;
        }

        /// <summary>
        /// Returns the fewest occupied cells found in any single row, paired with the full height.
        /// For example, rows holding 3 and 1 cells give (1, height), and a row with nothing in it
        /// gives 0.
        /// </summary>
        internal IntVector2 GetMinSize()
        {
            int minWidth = int.MaxValue;
            for (int z = 0; z < height; z++)
            {
                int rowWidth = 0;
                for (int x = 0; x < width; x++)
                {
                    if (grid[x + z * width] > 0)
                    {
                        rowWidth++;
                    }
                }
                if (rowWidth < minWidth)
                {
                    minWidth = rowWidth;
                }
            }

            return new IntVector2(minWidth, height);
        }

        public int size
        {
            get
            {
                int count = 0;
                foreach (ModuleTypes type in grid)
                {
                    if (type > 0)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        public bool IsValid(int x, int y)
        {
            // Out-of-range coordinates read as empty, which lets the outline scan probe one cell
            // past each edge.
            if (x < 0 || y < 0 || x >= width || y >= height)
            {
                return false;
            }
            return grid[x + y * width] > 0;
        }

        /// <summary>
        /// For the Blueprint generates the boundary polygon.
        /// </summary>
        /// <returns>polygon for the blueprints shape.</returns>
        public List<Vector2> BuildCollisionPointList()
        {
            List<EdgeLine> edgeGraph = new List<EdgeLine>();

            // Starting at -1 makes the neighbours beyond the border visible as empty, so border
            // edges are emitted too. Each step compares a cell only with its right and lower
            // neighbour, so every boundary between occupied and empty is met once. Each edge is
            // given a consistent direction so the edges chain into a loop.
            for (int y = -1; y < height; y++)
            {
                for (int x = -1; x < width; x++)
                {
                    bool blockLeft = IsValid(x, y);
                    bool blockRight = IsValid(x + 1, y);
                    bool blockDown = IsValid(x, y + 1);

                    if (!blockLeft && blockRight)
                    {
                        edgeGraph.Add(new EdgeLine(new Vector2(x + 1, y + 1), new Vector2(x + 1, y)));
                    }

                    if (!blockLeft && blockDown)
                    {
                        edgeGraph.Add(new EdgeLine(new Vector2(x, y + 1), new Vector2(x + 1, y + 1)));
                    }

                    if (blockLeft && !blockRight)
                    {
                        edgeGraph.Add(new EdgeLine(new Vector2(x + 1, y), new Vector2(x + 1, y + 1)));
                    }

                    if (blockLeft && !blockDown)
                    {
                        edgeGraph.Add(new EdgeLine(new Vector2(x + 1, y + 1), new Vector2(x, y + 1)));
                    }
                }
            }

            // Links each edge to one that starts where it ends; if several match, the last one in
            // the list wins.
            foreach (EdgeLine Segment1 in edgeGraph)
            {
                foreach (EdgeLine Segment2 in edgeGraph)
                {
                    if (Segment1.end == Segment2.start)
                    {
                        Segment1.next = Segment2;
                    }
                }
            }

            List<Vector2> temp = new List<Vector2>();
            // Needs at least one occupied cell, because an empty edge list has no element 0. The
            // walk stops when it returns to the first edge or reaches an edge with no successor.
            EdgeLine currentSegment = edgeGraph[0];
            while (currentSegment != null)
            {
                temp.Add(currentSegment.start);



                currentSegment = currentSegment.next;
                if (currentSegment == edgeGraph[0])
                {
                    break;
                }
            }

            for (int i = 0; i < temp.Count; i++)
            {
                if (i < temp.Count - 2)
                {
                    Vector2 pos1 = temp[i];
                    Vector2 pos2 = temp[i + 1];
                    Vector2 pos3 = temp[i + 2];

                    // Steps are axis-aligned and at least one unit long, so the dot product is at
                    // least 1 exactly when both steps point the same way, and 0 at a turn. For
                    // example, (0,0),(1,0),(2,0) drops (1,0), and i-- retests the same position
                    // with its new neighbour. Remove deletes the first point equal to pos2.
                    if (Vector2.Dot(pos2 - pos1, pos3 - pos2) >= 1.0f)
                    {
                        temp.Remove(pos2);
                        i--;
                    }
                }
            }

            return temp;
        }

        /// <summary>
        /// One directed outline segment; next is filled in by the linking pass.
        /// </summary>
        public class EdgeLine
        {
            public EdgeLine next;
            public Vector2 start;
            public Vector2 end;

            public EdgeLine(Vector2 start, Vector2 end)
            {
                this.start = start;
                this.end = end;
            }
        }

    }
}
