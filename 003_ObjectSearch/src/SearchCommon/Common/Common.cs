/*
 * Builds the overlay drawn over a search result's video, and the display text of selection
 * filters. GetTrackAndPath first asks GetTrackBoxByTime for the object's box at the playback time
 * and draws it as a rectangle. It then marks the path points that lie outside that box, with
 * larger start and end markers. getDisplayValue turns a filter's selected ids into a comma-joined
 * list of names.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
 
using VideoOS.Platform.Search;
using VideoOS.Platform.Search.FilterValues;
using VideoOS.Platform.Search.Results;
using ObjectSearch.SearchCommon.Metadata;
 
using System.Collections;

namespace ObjectSearch.SearchCommon.Common
{
    class Common
    {
        /// <summary>
        /// Keys of a SortedList are ascending, so each key owns the slot up to the next key.
        /// Example with keys 10.0 s, 10.5 s and 11.0 s: time 10.7 s gets the 10.5 s box, 11.1 s
        /// gets the last box because it is within 200 ms, and 11.3 s gets Rect.Empty.
        /// </summary>
        static Rect GetTrackBoxByTime(SortedList<DateTime, Rect> trackBoxs, DateTime time)
        {
            if (trackBoxs.Count == 0)
            {
                return Rect.Empty;
            }

            var keys = trackBoxs.Keys;
            var values = trackBoxs.Values;

            // With one key, only a time within 200 ms either side matches; an earlier time does
            // not fall back to it as in the multi-key case below.
            if (trackBoxs.Count == 1)
            {
                var diff = keys.First() - time;
                diff = diff.Duration();
                if(diff.TotalMilliseconds < 200)
                {
                    return values.First();
                }
                else
                {
                    return Rect.Empty;
                }
               
            }
            // Any time at or before the first key, however far before, returns the first box.
            if (time <= keys.First())
            {
                return values.First();
            }


            for (int i = 0; i < trackBoxs.Count; i++)
            {
                if (i == trackBoxs.Count - 1)
                {
                    var diff = keys[i] - time;
                    diff = diff.Duration();
                    if (diff.TotalMilliseconds < 200)
                    {
                        return values[i];
                    }
                }
                else if (time >= keys[i] && time < keys[i + 1])
                {
                    return values[i];
                }
            }

            return Rect.Empty;
        }

        public static Collection<BoundingShape> GetTrackAndPath(List<Point> pathPoints, SortedList<DateTime, Rect> trackBoxs, ObjType objType, DateTime time)
        {
            Color lineColor = Color.FromRgb(245, 227, 9);

            // Vehicles get their own line color; every other type keeps the default.
            if (objType == ObjType.ObjType_Vehicle)
            {
                lineColor = Color.FromRgb(50, 139, 236);
            }
            
            Collection<BoundingShape> boundingShapes = new Collection<BoundingShape>();
            Rect boundingBox = GetTrackBoxByTime(trackBoxs, time);
            // An empty box adds no rectangle, and the path check below then draws every point.
            if (Rect.Empty != boundingBox)
            {
                RectangleBoundingShape trackBox = new RectangleBoundingShape()
                {
                    X = boundingBox.X,
                    Y = boundingBox.Y,
                    Width = boundingBox.Width,
                    Height = boundingBox.Height,
                    LineColor = lineColor
                };

                boundingShapes.Add(trackBox);
            }

            // A single point draws nothing; with two or more points, each one outside the current
            // box gets a marker.
            if (pathPoints.Count > 1)
            {
                for (int i = 0; i < pathPoints.Count; i++)
                {
                    // Points covered by the current box are skipped, so markers do not sit on top
                    // of it.
                    if (boundingBox.IsEmpty || !boundingBox.Contains(pathPoints[i]))
                    {
                        // The list is oldest first, so the green marker is the start and the red
                        // one the end; both are twice the size of the middle nodes.
                        if (i == 0 || i == pathPoints.Count - 1)
                        {
                            EllipseBoundingShape circle = new EllipseBoundingShape()
                            {
                                X = pathPoints[i].X,
                                Y = pathPoints[i].Y,
                                Width = 0.012,
                                Height = 0.02,
                                LineColor = Colors.White,
                                FillColor = (i == 0 ? Colors.Green : Colors.Red)
                            };

                            boundingShapes.Add(circle);
                        }
                        else
                        {
                            EllipseBoundingShape node = new EllipseBoundingShape()
                            {
                                X = pathPoints[i].X,
                                Y = pathPoints[i].Y,
                                Width = 0.006,
                                Height = 0.01,
                                LineColor = lineColor,
                                FillColor = lineColor
                            };

                            boundingShapes.Add(node);
                        }
                    }
                }
            }

            return boundingShapes;
        }

        /// <summary>
        /// Ids missing from the dictionary are skipped, and names join with a bare comma, e.g.
        /// "A,B". If no id resolves, including when nothing is selected, the text is "No Selected".
        /// </summary>
        public static string getDisplayValue(SelectionFilterValue filterValue, Dictionary<Guid,String> defaultDictionary)
        {
            List<string> selectItems = new List<string>();
            foreach (var id in filterValue.SelectedIds)
            {
                if(defaultDictionary.TryGetValue(id, out var name))
                {
                    selectItems.Add(name);
                }
            }

            if (selectItems.Count > 0)
            {
                return string.Join(",", selectItems);
            }

            return "No Selected";
        }

    }
}
