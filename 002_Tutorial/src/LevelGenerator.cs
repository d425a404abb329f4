/*
 * Assigns roles to the finished room graph: PositionRooms picks a boss room, a start room,
 * optional quest rooms, shops, portals, and mutation shops and shrines, in that order. Each picker
 * reads the distances, articulation flags and dead-end flags set by InitRooms and adds flags to
 * RoomNode.type. Most pickers consider only rooms whose type is still Default, so earlier choices
 * remove rooms from later ones. The shop type with the larger count is placed first, and candidate
 * lists come from pools and are released before each picker returns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class LevelGenerator
{
    /// <summary>
    /// Filled by PositionRooms; finish is read by the portal picker and quest by the quest-extra
    /// picker.
    /// </summary>
    public RoomNode start, finish, quest, questExtra;
    /// <summary>
    /// Rooms carrying any of these roles are left out when portals are picked.
    /// </summary>
    const RoomType roomTypesWithNoPortal = RoomType.Start | RoomType.Boss | RoomType.Quest | RoomType.QuestExtra;
    /// <summary>
    /// Discovery counter for APUtil, reset at the start of each AP run.
    /// </summary>
    int time;

    /// <summary>
    /// Overwritten by each constructor call, so it refers to the most recently created generator.
    /// </summary>
    public static LevelGenerator Instance;
    public readonly GenerationParams parameters;

    public bool input;

    /// <summary>
    /// Puts the rooms with the highest average distance, the outlying ones, first.
    /// </summary>
    private Comparison<RoomNode> maxAverageDistanceComparison = delegate (RoomNode p1, RoomNode p2)
    {
        if (p1.averageDistance > p2.averageDistance)
            return -1;
        else if (p1.averageDistance < p2.averageDistance)
            return 1;
        else
            return 0;
    };
    /// <summary>
    /// Opposite order: the most central rooms come first.
    /// </summary>
    private Comparison<RoomNode> minAverageDistanceComparison = delegate (RoomNode p1, RoomNode p2)
    {
        if (p1.averageDistance > p2.averageDistance)
            return 1;
        else if (p1.averageDistance < p2.averageDistance)
            return -1;
        else
            return 0;
    };
    /// <summary>
    /// Highest tmpValue first, used to rank portal candidates by how spread out they are.
    /// </summary>
    private Comparison<RoomNode> maxTmpValueComparison = delegate (RoomNode p1, RoomNode p2)
    {
        if (p1.tmpValue > p2.tmpValue)
            return -1;
        else if (p1.tmpValue < p2.tmpValue)
            return 1;
        else
            return 0;
    };

    public LevelGenerator(GenerationParams _parameters)
    {
        // grid and openPositions are claimed from pools here and handed back by Dispose.
        grid = DictionaryPool<Vector2Int, RoomNode>.Claim(4);
        openPositions = ListPool<Vector2Int>.Claim(8);
        Instance = this;
        input = false;
        parameters = _parameters;
    }

    /// <summary>
    /// Order matters: start needs finish's distances, quest extra needs quest, and later pickers
    /// skip rooms that already have a type. Returns false only when no finish, quest or quest extra
    /// room fits.
    /// </summary>
    private bool PositionRooms()
    {
        //start & finish
        finish = ChooseFinishRoom();
        if (finish == null)
        {
            return false;
        }
        start = ChooseStartRoom(finish);

        //quest & quest extra
        if (parameters.questCount > 0)
        {
            quest = ChooseQuestRoom();
            if (quest == null)
            {
                return false;
            }

            questExtra = ChooseQuestExtraRoom();
            if (questExtra ==  null)
            {
                return false;
            }
        }

        //shops
        if (parameters.itemShopCount >= parameters.foodShopCount)
        {
            //item
            ChooseDiversePositions(RoomType.ItemShop, parameters.itemShopCount, Mathf.Max(parameters.num / 6, 2));

            //food
            ChooseDiversePositions(RoomType.FoodShop, parameters.foodShopCount, Mathf.Max(parameters.num / 4, 3));
        }
        else
        {
            //food
            ChooseDiversePositions(RoomType.FoodShop, parameters.foodShopCount, Mathf.Max(parameters.num / 4, 3));

            //item
            ChooseDiversePositions(RoomType.ItemShop, parameters.itemShopCount, Mathf.Max(parameters.num / 6, 2));
        }

        //portals
        if (parameters.portalsCount > 1)
        {
            // Reached only when more than one portal is configured.
            ChoosePortals();
        }

        //treasures
        ChooseTreasureRooms();

        return true;
    }

    //Quest: leaf, don't have any doors that aren't for the quest
    private RoomNode ChooseQuestRoom()
    {
        List<RoomNode> poss = ListPool<RoomNode>.Claim(8);
        for (int i = 0; i < rooms.Count; i++)
        {
            RoomNode node = rooms[i];
            if (node.type != RoomType.Default)
                continue;

            //doors
            if (node.neighborDirections.Count > parameters.questRoomDoors.Count)
                continue;

            // Every door direction must be in questRoomDoors; the count check above rejects rooms
            // with too many doors before this loop runs.
            bool isValid = true;
            for (int j = 0; j < node.neighborDirections.Count; j++)
            {
                if (!parameters.questRoomDoors.Contains(node.neighborDirections[j]))
                {
                    isValid = false;
                    break;
                }
            }

            if (!isValid)
                continue;

            //add to list of possibilities
            poss.Add(node);
        }

        //if no possibilities were found, generate a new level
        RoomNode ret = null;
        if (poss.Count > 0)
        {
            ret = Global.rnd.Element(poss);
            ret.type |= RoomType.Quest;
        }

        ListPool<RoomNode>.Release(poss);

        return ret;
    }

    //Quest Extra: away from the quest room, isn't part of the main path
    private RoomNode ChooseQuestExtraRoom()
    {
        List<RoomNode> poss = ListPool<RoomNode>.Claim(8);
        for (int i = 0; i < rooms.Count; i++)
        {
            RoomNode node = rooms[i];
            if (node.type != RoomType.Default)
                continue;

            if (node.articulationPoint)
                continue;

            // Accepts a room with one neighbour or exactly two. Combined with the articulation
            // check, a two-neighbour room lies on a loop, so taking it out of the main route
            // disconnects nothing.
            if (!node.deadEnd && node.nCount != 2)
                continue;

            //make sure it's at least 2 blocks from the quest room
            if (node.distances[quest] <= 1)
                continue;

            poss.Add(node);
        }

        RoomNode ret = null;
        if (poss.Count > 0)
        {
            ret = Global.rnd.Element(poss);
            ret.type |= RoomType.QuestExtra;
        }

        ListPool<RoomNode>.Release(poss);

        return ret;
    }

    //finish room: far from start, dead end, not a chke point
    private RoomNode ChooseFinishRoom()
    {
        List<RoomNode> poss = ListPool<RoomNode>.Claim(8);
        for (int i = 0; i < rooms.Count; i++)
        {
            RoomNode node = rooms[i];
            if (node.type != RoomType.Default)
                continue;

            if (node.articulationPoint)
                continue;

            if (!node.deadEnd && node.nCount != 2)
                continue;

            // maxDistance is the room's greatest shortest-path distance to any room, so only rooms
            // with some room at least minFinishDistance steps away qualify.
            if (node.maxDistance < parameters.minFinishDistance)
                continue;

            poss.Add(node);
        }

        RoomNode ret = null;
        if (poss.Count > 0)
        {
            ret = Global.rnd.Element(poss);
            ret.type |= RoomType.Boss;
        }

        ListPool<RoomNode>.Release(poss);

        return ret;
    }

    //start room: far from finish, not articulation point, also for the item shop
    private RoomNode ChooseStartRoom(RoomNode finish)
    {
        List<RoomNode> poss = ListPool<RoomNode>.Claim(8);
        int threshold = parameters.minFinishDistance;
        // Each empty pass lowers the threshold by one. poss grows only on a pass that finds a
        // room, so no room is added twice. With minFinishDistance 5 and no room 5 steps from the
        // finish, the second pass accepts rooms 4 steps away.
        while (poss.Count == 0)
        {
            for (int i = 0; i < rooms.Count; i++)
            {
                RoomNode node = rooms[i];
                if (node.type != RoomType.Default)
                    continue;

                if (node.articulationPoint)
                    continue;

                if (node.distances[finish] < threshold)
                    continue;

                poss.Add(node);
            }

            threshold -= 1;
        }

        RoomNode ret = Global.rnd.Element(poss);
        // The start room also receives the ItemShop flag, which removes it from the shop picker's
        // Default candidates.
        ret.type |= RoomType.Start | RoomType.ItemShop;

        ListPool<RoomNode>.Release(poss);

        return ret;
    }

    //item shop & food shop rooms are far from other rooms
    private void ChooseDiversePositions(RoomType type, int count, int distanceThreshold, List<RoomNode> excludes = null)
    {
        List<RoomNode> choices = ListPool<RoomNode>.Claim(8);
        List<RoomNode> localPoss = ListPool<RoomNode>.Claim(8);
        // This loop ends once count rooms fit. With fewer free rooms than count, it ends when the
        // threshold falls below zero and no room of this type is placed.
        while (choices.Count < count && distanceThreshold >= 0)
        {
            // Makes up to ten random attempts per threshold. Each attempt picks rooms one by one,
            // each at least distanceThreshold steps from every earlier pick.
            for (int j = 0; j < 10; j++)
            {
                for (int i = 0; i < count; i++)
                {
                    localPoss.Clear();

                    //find all locations that meet the criteria
                    for (int k = 0; k < rooms.Count; k++)
                    {
                        RoomNode node = rooms[k];
                        if (node.type != RoomType.Default)
                            continue;
                        if (choices.Contains(node))
                            continue;
                        if (excludes != null && excludes.Contains(node))
                            continue;

                        //other criteria
                        bool isGood = true;
                        for (int l = 0; l < choices.Count; l++)
                        {
                            if (node.distances[choices[l]] < distanceThreshold)
                            {
                                isGood = false;
                            }
                        }

                        if (!isGood)
                            continue;

                        localPoss.Add(node);
                    }

                    // A dead end discards the whole attempt, so a partial set is never kept; after
                    // ten failed attempts the threshold drops by one. For count 2 and threshold 5,
                    // the second pick must be at least 5 steps from the first.
                    if (localPoss.Count == 0)
                    {
                        choices.Clear();
                        break;
                    }

                    choices.Add(Global.rnd.Element(localPoss));
                }

                if (choices.Count == count)
                    break;
            }

            distanceThreshold -= 1;
        }

        for (int i = 0; i < choices.Count; i++)
        {
            choices[i].type |= type;
        }

        ListPool<RoomNode>.Release(choices);
        ListPool<RoomNode>.Release(localPoss);
        // The caller's excludes list goes back to ListPool<RoomNode> here, so it must come from
        // that pool and must not be used afterwards.
        if (excludes != null)
            ListPool<RoomNode>.Release(excludes);
    }

    //portals are: far apart, dead ends, not on the direct path between start & boss
    private void ChoosePortals()
    {
        int portalsCount = 0;

        List<RoomNode> choices = ListPool<RoomNode>.Claim(8);
        List<RoomNode> localPoss = ListPool<RoomNode>.Claim(8);
        int distanceThreshold = parameters.minPortalDistance;

        //pick the deadends
        for (int i = 0; i < rooms.Count; i++)
        {
            RoomNode node = rooms[i];
            if (node.type.HasAny(roomTypesWithNoPortal))
                continue;
            if (node.distances[finish] < 1) //includes start
                continue;
            if (!node.deadEnd)
                continue;

            localPoss.Add(node);
        }

        //make sure localPoss has enough values
        if (localPoss.Count < parameters.portalsCount)
        {
            // With too few dead ends, sorting puts outlying rooms first for the top-up below. This
            // reorders the shared rooms list for all later code.
            rooms.Sort(maxAverageDistanceComparison);
        }

        // Tops the candidate list up to twice portalsCount, taking rooms in their current order.
        for (int i = 0; localPoss.Count < parameters.portalsCount * 2 && i < rooms.Count; i++)
        {
            RoomNode node = rooms[i];
            if (node.type.HasAny(roomTypesWithNoPortal) || localPoss.Contains(node) || node.distances[finish] < 1)
                continue;

            localPoss.Add(node);
        }

        //get the portals that are the furthest away from each other
        for (int i = 0; i < localPoss.Count; i++)
        {
            // tmpValue becomes the mean distance to all candidates, with the candidate itself
            // counted at 0. Sorting by it in descending order tries the most spread-out candidates
            // first.
            localPoss[i].tmpValue = 0;
            for (int j = 0; j < localPoss.Count; j++)
            {
                localPoss[i].tmpValue += localPoss[i].distances[localPoss[j]];
            }
            localPoss[i].tmpValue /= localPoss.Count;
        }

        localPoss.Sort(maxTmpValueComparison);

        for (int i = 0; i < localPoss.Count; i++)
        {
            bool isGood = true;
            for (int j = 0; j < choices.Count; j++)
            {
                // Greedy pick: a candidate joins only if it is at least minPortalDistance from
                // every portal already chosen.
                if (localPoss[i].distances[choices[j]] < distanceThreshold)
                {
                    isGood = false;
                }
            }

            if (isGood)
                choices.Add(localPoss[i]);

            if (choices.Count == parameters.portalsCount)
                break;
        }

        for (int i = 0; i < Mathf.Min(choices.Count, parameters.portalsCount); i++)
        {
            choices[i].type |= RoomType.Portal;
            portalsCount += 1;
        }

        //make sure every portal is as far away from the direct path as possible
        rooms.Sort(minAverageDistanceComparison);
        // The first room in ascending average distance that is far enough from all chosen portals,
        // and carries none of the excluded roles, gets one extra Portal flag. The total can
        // therefore reach portalsCount + 1.
        for (int i = 0; i < rooms.Count; i++)
        {
            RoomNode node = rooms[i];
            if (node.type.HasAny(roomTypesWithNoPortal))
                continue;
            if (choices.Contains(node))
                continue;
            if (node.distances[finish] < 1) //includes start
                continue;

            //other criteria
            bool isGood = true;
            for (int j = 0; j < choices.Count; j++)
            {
                if (node.distances[choices[j]] < distanceThreshold)
                {
                    isGood = false;
                }
            }

            if (isGood)
            {
                node.type |= RoomType.Portal;
                portalsCount += 1;
                break;
            }
        }

        //if there's only 1 portal, remove the portal
        if (portalsCount < 2)
        {
            // Portals only work in pairs, so a lone portal is stripped. With portalsCount 2, one
            // greedy pick and no extra room, no portal remains.
            for (int i = 0; i < rooms.Count; i++)
            {
                rooms[i].type &= ~RoomType.Portal;
            }
        }

        ListPool<RoomNode>.Release(choices);
        ListPool<RoomNode>.Release(localPoss);
    }

    //choose rooms for treasure stealing & mutation
    private void ChooseTreasureRooms()
    {
        if (parameters.rerollShrinesCount == 0 && parameters.shrinesCount == 0)
            return;

        List<RoomNode> poss = ListPool<RoomNode>.Claim(8);
        for (int i = 0; i < rooms.Count; i++)
        {
            // Only rooms whose type is exactly Default or exactly Portal qualify.
            if (rooms[i].type == RoomType.Default || rooms[i].type == RoomType.Portal)
            {
                poss.Add(rooms[i]);
            }
        }

        for (int i = 0; i < parameters.rerollShrinesCount && poss.Count > 0; i++)
        {
            RoomNode node = Global.rnd.Element(poss);
            node.type |= RoomType.MutationShop;
            // Removing the pick keeps one room from receiving both a mutation shop and a shrine.
            // Both loops stop early when candidates run out.
            poss.Remove(node);
        }

        for (int i = 0; i < parameters.shrinesCount && poss.Count > 0; i++)
        {
            RoomNode node = Global.rnd.Element(poss);
            node.type |= RoomType.Shrine;
            poss.Remove(node);
        }

        ListPool<RoomNode>.Release(poss);
    }
}
