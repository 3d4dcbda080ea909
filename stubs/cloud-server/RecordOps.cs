// Small working replacement for the program's cloud web API, for running and testing the program
// off-line. This file holds the synchronised records (results, points, measurers, tags, test
// courses), devices and the reference lists (industries, notices).
using System.Text.Json.Nodes;

namespace CloudServer
{
    static class RecordOps
    {
        private static readonly string[] DataKeys =
        {
            "id", "user_seq", "measure_date", "time_zone_field", "value", "state_flg", "set_place", "point",
            "ref_value1", "ref_value2", "result", "measurer", "biko", "upd_date", "del_flg", "measure_no", "point_id",
            "course_seq", "step_no", "course_name", "state_flg2", "sub_information", "serial_no"
        };
        private static readonly string[] PointKeys =
        {
            "id", "user_seq", "set_place", "point", "photo", "photo_value", "ref_value1", "ref_value2", "upd_date",
            "del_flg", "display_name"
        };
        private static readonly string[] MeasurerKeys = { "id", "user_seq", "measurer", "measurer_icon", "upd_date", "del_flg" };
        private static readonly string[] TagKeys = { "id", "user_seq", "tag_name", "upd_date", "del_flg" };
        private static readonly string[] CourseKeys =
        {
            "course_seq", "course_name", "measurer_id", "send_flg", "user_seq", "display_name", "upd_date", "delete_flg",
            "admin_flg"
        };
        private static readonly string[] InfoKeys =
        {
            "info_seq", "info_start_date", "info_end_date", "lang_kbn", "title", "text1", "text2", "text3", "text4",
            "text5", "photo1", "photo2", "photo3", "photo4", "photo5", "photo1_value", "photo2_value", "photo3_value",
            "photo4_value", "photo5_value", "upd_date", "del_flg", "url1", "url2", "url3", "url4", "url5",
            "link_character1", "link_character2", "link_character3", "link_character4", "link_character5"
        };

        /// <summary>
        /// Most live test courses one user may have (the client's own limit).
        /// </summary>
        private const int TEST_COURSE_MAX = 100;

        public static Reply ExecData(Store store, Request request) => Exec(store, request, "t_measure_data", "id");
        public static Reply ExecPoint(Store store, Request request) => Exec(store, request, "m_point", "id");
        public static Reply ExecMeasurer(Store store, Request request) => Exec(store, request, "m_measurer", "id");
        public static Reply ExecTag(Store store, Request request) => Exec(store, request, "m_tag", "id");

        public static Reply DataList(Store store, Request request) => List(store, request, "t_measure_data", Target(store, request), DataKeys);
        public static Reply PointList(Store store, Request request) => List(store, request, "m_point", Target(store, request), PointKeys);
        public static Reply TagList(Store store, Request request) => List(store, request, "m_tag", Target(store, request), TagKeys);
        public static Reply MeasurerList(Store store, Request request) => List(store, request, "m_measurer", request.Caller.Seq, MeasurerKeys);

        public static Reply ExecTestCourse(Store store, Request request)
        {
            var caller = request.Caller.Seq.ToString();
            var table = store.Table("m_test_course");
            var own = request.Rows.Where(row => Store.Text(row, "user_seq") == caller).ToList();
            var sent = own.Select(row => Store.Text(row, "course_seq")).ToHashSet();
            var live = table.Rows.Count(x => x["user_seq"] == caller && x.GetValueOrDefault("delete_flg") != "1" && !sent.Contains(x["course_seq"]))
                       + own.Count(row => Store.Text(row, "delete_flg") != "1");
            if (live > TEST_COURSE_MAX)
            {
                throw new ApiError("E00014");
            }
            return Exec(store, request, "m_test_course", "course_seq");
        }

        public static Reply TestCourseList(Store store, Request request)
        {
            var result = new JsonArray();
            foreach (var record in Since(store, request, "m_test_course", request.Caller.Seq))
            {
                var row = Store.Project(record, CourseKeys);
                row["course"] = JsonNode.Parse(record.GetValueOrDefault("course") ?? "[]");
                result.Add(row);
            }
            return Reply.Ok(null, result);
        }

        /// <summary>
        /// Keeps the last information sent for each instrument serial number.
        /// </summary>
        public static Reply ExecDevice(Store store, Request request)
        {
            var record = Flatten(request.Row);
            record["owner"] = request.Caller.Seq.ToString();
            record["date"] = store.Now();
            store.State.Devices[request.Text("serial_no")] = record;
            return Reply.Ok();
        }

        public static Reply IndustryList(Store store, Request request)
        {
            var result = new JsonArray();
            foreach (var row in store.Industries.OfType<JsonObject>())
            {
                result.Add(new JsonObject { ["industry_kbn"] = Store.Text(row, "industry_kbn"), ["industry_type"] = Store.Text(row, "industry_type") });
            }
            return Reply.Ok(null, result);
        }

        public static Reply InfoList(Store store, Request request)
        {
            var since = request.Text("upd_date");
            var result = new JsonArray();
            foreach (var row in store.Notices.OfType<JsonObject>().Select(Flatten)
                         .Where(x => Store.After(x.GetValueOrDefault("upd_date"), since))
                         .OrderBy(x => x.GetValueOrDefault("upd_date"), StringComparer.Ordinal))
            {
                result.Add(Store.Project(row, InfoKeys));
            }
            return Reply.Ok(null, result);
        }

        /// <summary>
        /// Upserts the rows in order and answers one {idKey} per row. Only the caller's own rows
        /// (user_seq = caller) are written; others get their id back unchanged. An empty or
        /// unknown id inserts with a new id. upd_date is kept as sent (server time when empty).
        /// </summary>
        private static Reply Exec(Store store, Request request, string tableName, string idKey)
        {
            var table = store.Table(tableName);
            var caller = request.Caller.Seq.ToString();
            var result = new JsonArray();
            foreach (var row in request.Rows)
            {
                var id = Store.Text(row, idKey) ?? "";
                if (Store.Text(row, "user_seq") == caller)
                {
                    var record = Flatten(row);
                    var index = table.Rows.FindIndex(x => x[idKey] == id && x["user_seq"] == caller);
                    if (index < 0)
                    {
                        id = (table.Next++).ToString();
                    }
                    record[idKey] = id;
                    if (string.IsNullOrEmpty(record.GetValueOrDefault("upd_date")))
                    {
                        record["upd_date"] = store.Now();
                    }
                    if (record.TryGetValue("course", out var course))
                    {
                        record["course"] = CoursePoints(course, id);
                    }
                    if (index < 0)
                    {
                        table.Rows.Add(record);
                    }
                    else
                    {
                        table.Rows[index] = record;
                    }
                }
                result.Add(new JsonObject { [idKey] = id });
            }
            return Reply.Ok(null, result);
        }

        /// <summary>
        /// A test course's point list as JSON text, ordered by course_index, each point tied to
        /// the course's sequence number. Accepts the list nested or as a JSON string.
        /// </summary>
        private static string CoursePoints(string? course, string courseSeq)
        {
            var node = string.IsNullOrEmpty(course) ? null : JsonNode.Parse(course);
            if (node is JsonValue text && text.TryGetValue<string>(out var inner))
            {
                node = JsonNode.Parse(inner);
            }
            var points = new JsonArray();
            foreach (var point in (node as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                         .OrderBy(p => int.TryParse(Store.Text(p, "course_index"), out var i) ? i : 0))
            {
                points.Add(new JsonObject
                {
                    ["course_master_seq"] = courseSeq,
                    ["course_index"] = Store.Text(point, "course_index"),
                    ["server_id"] = Store.Text(point, "server_id"),
                    ["upd_date"] = Store.Text(point, "upd_date")
                });
            }
            return points.ToJsonString();
        }

        private static Reply List(Store store, Request request, string tableName, int owner, string[] keys)
        {
            var result = new JsonArray();
            foreach (var record in Since(store, request, tableName, owner))
            {
                result.Add(Store.Project(record, keys));
            }
            return Reply.Ok(null, result);
        }

        /// <summary>
        /// The owner's records changed after the body's upd_date, oldest first.
        /// </summary>
        private static IEnumerable<Dictionary<string, string?>> Since(Store store, Request request, string tableName, int owner)
        {
            var since = request.Text("upd_date");
            return store.Table(tableName).Rows
                .Where(x => x["user_seq"] == owner.ToString() && Store.After(x["upd_date"], since))
                .OrderBy(x => x["upd_date"], StringComparer.Ordinal);
        }

        /// <summary>
        /// Whose records a list call reads: the body's user_seq, which must be the caller or
        /// someone in the caller's group user list (else E00007).
        /// </summary>
        private static int Target(Store store, Request request)
        {
            if (!int.TryParse(request.Text("user_seq"), out var target) || target == request.Caller.Seq)
            {
                return request.Caller.Seq;
            }
            if (!GroupOps.Visible(store, request.Caller).Contains(target))
            {
                throw new ApiError("E00007");
            }
            return target;
        }

        private static Dictionary<string, string?> Flatten(JsonObject row)
        {
            return row.ToDictionary(pair => pair.Key, pair => Store.Text(row, pair.Key));
        }
    }
}
