// Stand-in for Google.Apis.Tasks.v1 together with Google's tasks service (see README.md): no registry
// serves the library and the service can't be reached here. Only what src/ calls; the requests
// work on one account held in memory for the process, shared by every TasksService.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using Google.Apis.Services;
using Google.Apis.Tasks.v1.Data;
using GoogleStubs;
using Task = Google.Apis.Tasks.v1.Data.Task;

namespace Google.Apis.Tasks.v1
{
    public class TasksService
    {
        /// <summary>
        /// The initializer is ignored in this stub, whereas the library's service takes its
        /// credentials and HTTP settings from it. Every service here reaches the same in-memory
        /// lists.
        /// </summary>
        public TasksService(BaseClientService.Initializer initializer)
        {
            Tasklists = new TasklistsResource();
            Tasks = new TasksResource();
        }

        public TasklistsResource Tasklists { get; private set; }

        public TasksResource Tasks { get; private set; }
    }

    /// <summary>
    /// The account: its task lists and, for each, its tasks.
    /// </summary>
    internal static class TasksAccount
    {
        internal class List
        {
            public TaskList Entry;
            public List<Task> Tasks = new List<Task>();
        }

        internal static readonly List<List> Lists = new[] { "@default:My Tasks", "work:Work" }
            .Select(l => l.Split(':'))
            .Select(l => new List { Entry = new TaskList { Id = l[0], Title = l[1], SelfLink = "https://www.googleapis.com/tasks/v1/users/@me/lists/" + l[0], Updated = DateTime.UtcNow } })
            .ToList();

        internal static Exception Fail(HttpStatusCode status, string message)
        {
            return Stub.Fail("tasks", status, message);
        }

        internal static List Find(string tasklist)
        {
            return Lists.FirstOrDefault(l => l.Entry.Id == tasklist) ?? throw Fail(HttpStatusCode.NotFound, "Task list not found: " + tasklist);
        }

        internal static Task FindTask(IEnumerable<Task> tasks, string taskId)
        {
            return tasks.FirstOrDefault(t => t.Id == taskId) ?? throw Fail(HttpStatusCode.NotFound, "Task not found: " + taskId);
        }

        /// <summary>
        /// Siblings by Position, each subtask right after its parent.
        /// </summary>
        internal static IEnumerable<Task> Ordered(List list, string parent)
        {
            foreach (var task in Children(list, parent))
            {
                yield return task;
                foreach (var child in Ordered(list, task.Id))
                {
                    yield return child;
                }
            }
        }

        internal static List<Task> Children(List list, string parent)
        {
            return list.Tasks.Where(t => t.Parent == parent).OrderBy(t => t.Position, StringComparer.Ordinal).ToList();
        }
    }

    public class TasklistsResource
    {
        public ListRequest List()
        {
            return new ListRequest();
        }

        public class ListRequest
        {
            public long? MaxResults { get; set; }
            public string PageToken { get; set; }

            public TaskLists Execute()
            {
                string next;
                var page = Stub.Page("tasks", TasksAccount.Lists.Select(l => l.Entry).ToList(), PageToken, MaxResults, 20, out next);
                return new TaskLists { Items = page, NextPageToken = next };
            }
        }
    }

    public class TasksResource
    {
        public ListRequest List(string tasklist) { return new ListRequest { tasklist = tasklist }; }

        public InsertRequest Insert(Task body, string tasklist) { return new InsertRequest { body = body, tasklist = tasklist }; }

        public PatchRequest Patch(Task body, string tasklist, string task) { return new PatchRequest { body = body, tasklist = tasklist, task = task }; }

        public DeleteRequest Delete(string tasklist, string task) { return new DeleteRequest { tasklist = tasklist, task = task }; }

        public class ListRequest
        {
            internal string tasklist;

            public long? MaxResults { get; set; }
            public string PageToken { get; set; }
            public string DueMax { get; set; }
            public string DueMin { get; set; }
            /// <summary>
            /// No filter below reads ShowHidden, so it changes nothing in this stub, whereas the
            /// service returns hidden tasks only when it is true.
            /// </summary>
            public bool? ShowHidden { get; set; }
            public bool? ShowCompleted { get; set; }
            public bool? ShowDeleted { get; set; }
            public string CompletedMax { get; set; }
            public string CompletedMin { get; set; }
            public string UpdatedMin { get; set; }

            public Data.Tasks Execute()
            {
                var items = TasksAccount.Ordered(TasksAccount.Find(tasklist), null)
                    .Where(t => ShowCompleted != false || t.Status != "completed")
                    .Where(t => ShowDeleted == true || t.Deleted != true)
                    .Where(t => Within(t.Due, DueMin, DueMax) && Within(t.Completed, CompletedMin, CompletedMax) && Within(t.Updated, UpdatedMin, null))
                    .ToList();
                string next;
                var page = Stub.Page("tasks", items, PageToken, MaxResults, 20, out next);
                return new Data.Tasks { Items = page, NextPageToken = next };
            }

            /// <summary>
            /// The bounds are RFC 3339 strings; a task without the date is outside a given bound.
            /// </summary>
            private static bool Within(DateTime? value, string min, string max)
            {
                if (string.IsNullOrEmpty(min) && string.IsNullOrEmpty(max))
                {
                    return true;
                }
                if (!value.HasValue)
                {
                    return false;
                }
                var time = value.Value.ToUniversalTime();
                return (string.IsNullOrEmpty(min) || time >= XmlConvert.ToDateTimeOffset(min).UtcDateTime)
                    && (string.IsNullOrEmpty(max) || time <= XmlConvert.ToDateTimeOffset(max).UtcDateTime);
            }
        }

        public class InsertRequest
        {
            internal Task body;
            internal string tasklist;

            public string Parent { get; set; }
            public string Previous { get; set; }

            /// <summary>
            /// The task goes first among its siblings, or right after Previous.
            /// </summary>
            public Task Execute()
            {
                var list = TasksAccount.Find(tasklist);
                string parent = string.IsNullOrEmpty(Parent) ? null : TasksAccount.FindTask(list.Tasks, Parent).Id;
                var siblings = TasksAccount.Children(list, parent);
                int at = string.IsNullOrEmpty(Previous) ? 0 : siblings.IndexOf(TasksAccount.FindTask(siblings, Previous)) + 1;
                var task = Stub.Copy(body);
                task.Id = Guid.NewGuid().ToString("N");
                task.Parent = parent;
                task.SelfLink = "https://www.googleapis.com/tasks/v1/lists/" + tasklist + "/tasks/" + task.Id;
                task.Updated = DateTime.UtcNow;
                if (string.IsNullOrEmpty(task.Status))
                {
                    task.Status = "needsAction";
                }
                siblings.Insert(at, task);
                for (int i = 0; i < siblings.Count; i++)
                {
                    siblings[i].Position = i.ToString("D20");
                }
                list.Tasks.Add(task);
                return Stub.Copy(task);
            }
        }

        public class PatchRequest
        {
            internal Task body;
            internal string tasklist;
            internal string task;

            public Task Execute()
            {
                var stored = TasksAccount.FindTask(TasksAccount.Find(tasklist).Tasks, task);
                stored.Title = body.Title ?? stored.Title;
                stored.Notes = body.Notes ?? stored.Notes;
                stored.Status = body.Status ?? stored.Status;
                stored.Due = body.Due ?? stored.Due;
                stored.Completed = body.Completed ?? stored.Completed;
                stored.Deleted = body.Deleted ?? stored.Deleted;
                if (body.Status == "completed" && body.Completed == null)
                {
                    stored.Completed = DateTime.UtcNow;
                }
                if (body.Status == "needsAction")
                {
                    stored.Completed = null;
                }
                stored.Updated = DateTime.UtcNow;
                return Stub.Copy(stored);
            }
        }

        public class DeleteRequest
        {
            internal string tasklist;
            internal string task;

            public string Execute()
            {
                TasksAccount.FindTask(TasksAccount.Find(tasklist).Tasks, task).Deleted = true;
                return "";
            }
        }
    }
}

namespace Google.Apis.Tasks.v1.Data
{
    public class TaskLists
    {
        public IList<TaskList> Items { get; set; }
        public string NextPageToken { get; set; }
    }

    public class TaskList
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string SelfLink { get; set; }
        public DateTime? Updated { get; set; }
    }

    public class Tasks
    {
        public IList<Task> Items { get; set; }
        public string NextPageToken { get; set; }
    }

    public class Task
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public DateTime? Updated { get; set; }
        public string SelfLink { get; set; }
        public string Parent { get; set; }
        public string Position { get; set; }
        public string Notes { get; set; }
        public string Status { get; set; }
        public DateTime? Due { get; set; }
        public DateTime? Completed { get; set; }
        public bool? Deleted { get; set; }
    }
}
