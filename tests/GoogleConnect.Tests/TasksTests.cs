/*
 * Drives the task calls of a signed-in GoogleConnector against the @default list and checks the
 * XML replies, then runs TaskMapping's Map and Fill directly on library Task objects. The account
 * keeps tasks from earlier tests, so each test gives its titles a prefix of its own. Tasks then
 * keeps only the titles starting with that prefix.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using GoogleConnect.Tasks.Data;
using Xunit;
using ApiTask = Google.Apis.Tasks.v1.Data.Task;

namespace GoogleConnect.Tests
{
    public class TasksTests
    {
        private readonly GoogleConnector _connector = Connector.SignedIn();

        private XElement Create(string taskXml, string options = "")
        {
            return _connector.Call("Tasks.CreateTask", "<request><tasklist>@default</tasklist>" + options + "<task>" + taskXml + "</task></request>");
        }

        private XElement[] Tasks(string title, string options = "")
        {
            var tasks = _connector.Call("Tasks.GetTasks", "<request><tasklist>@default</tasklist><maxresults>100</maxresults>" + options + "</request>");
            return tasks.Elements("task").Where(t => ((string)t.Element("title")).StartsWith(title)).ToArray();
        }

        [Fact]
        public void GetTaskLists_lists_both_lists_and_pages()
        {
            string Ids(XElement lists) => string.Join(",", lists.Elements("tasklist").Select(l => (string)l.Element("id")));

            Assert.Equal("@default,work", Ids(_connector.Call("Tasks.GetTaskLists", "")));
            var first = _connector.Call("Tasks.GetTaskLists", "<request><maxresults>1</maxresults></request>");
            Assert.Equal("@default", Ids(first));
            var second = _connector.Call("Tasks.GetTaskLists", "<request><maxresults>1</maxresults><pagetoken>" + (string)first.Element("nextpagetoken") + "</pagetoken></request>");
            Assert.Equal("work", Ids(second));
            Assert.Null(second.Element("nextpagetoken"));
        }

        [Fact]
        public void CreateTask_then_GetTasks_returns_the_values_in_list_order()
        {
            string older = (string)Create("<title>task-create older</title><notes>first \U0001F34E</notes><due>2027-01-10T00:00:00Z</due>").Element("id");
            string newer = (string)Create("<title>task-create newer</title>").Element("id");
            Create("<title>task-create after older</title>", "<previous>" + older + "</previous>");

            var tasks = Tasks("task-create");

            // A new task goes first among its siblings unless previous is given. Here older is
            // created, then newer goes above it, then the third is placed right after older. The
            // result is newer, older, after older.
            Assert.Equal(new[] { "task-create newer", "task-create older", "task-create after older" }, tasks.Select(t => (string)t.Element("title")));
            Assert.Equal(newer, (string)tasks[0].Element("id"));
            Assert.Equal(older, (string)tasks[1].Element("id"));
            // Notes holding a character outside the Basic Multilingual Plane come back unchanged.
            Assert.Equal("first \U0001F34E", (string)tasks[1].Element("notes"));
            Assert.Equal(new DateTime(2027, 1, 10, 0, 0, 0, DateTimeKind.Utc), ((DateTime)tasks[1].Element("due")).ToUniversalTime());
            // No status was given, so the task was stored as needsAction.
            Assert.Equal("needsAction", (string)tasks[2].Element("status"));
        }

        [Fact]
        public void UpdateTask_completes_the_task_and_keeps_its_other_fields()
        {
            string id = (string)Create("<title>task-update</title><notes>keep me</notes>").Element("id");

            // The update sends only the id and status completed.
            var updated = _connector.Call("Tasks.UpdateTask", "<request><tasklist>@default</tasklist><task><id>" + id + "</id><status>completed</status></task></request>");

            Assert.Equal("task-update", (string)updated.Element("title"));
            Assert.Equal("keep me", (string)updated.Element("notes"));
            // The title and notes, absent from the update, are kept, and a completion time is
            // filled in even though none was sent.
            Assert.NotNull(updated.Element("completed"));
            Assert.Equal("completed", (string)Tasks("task-update").Single().Element("status"));
            // With showcompleted false, the completed task drops out of the listing.
            Assert.Empty(Tasks("task-update", "<showcompleted>false</showcompleted>"));
        }

        [Fact]
        public void DeleteTask_marks_the_task_deleted_and_an_unknown_id_fails()
        {
            string id = (string)Create("<title>task-delete</title>").Element("id");

            // A delete answers with no XML, only the token suffix.
            string reply = _connector.InvokeGoogle("Tasks.DeleteTask", "<request><tasklist>@default</tasklist><task><id>" + id + "</id></task></request>");

            Assert.StartsWith("RefreshToken=r1;TokenInfo=", reply);
            // The deleted task is hidden by default and is listed, with deleted true, only when
            // showdeleted is given.
            Assert.Empty(Tasks("task-delete"));
            Assert.Equal("true", (string)Tasks("task-delete", "<showdeleted>true</showdeleted>").Single().Element("deleted"));
            // An id that matches no task answers an error element.
            var error = XElement.Parse(_connector.InvokeGoogle("Tasks.DeleteTask", "<request><tasklist>@default</tasklist><task><id>no-such-task</id></task></request>"));
            Assert.Equal("error", error.Name.LocalName);
        }

        [Fact]
        public void Map_writes_deleted_false_and_Fill_keeps_fields_the_request_leaves_blank()
        {
            // A library task with no Deleted value maps to deleted false.
            Assert.False(TaskMapping.Map(new ApiTask { Title = "t" }).Deleted);

            var task = new ApiTask { Title = "kept", Notes = "kept notes", Due = new DateTime(2027, 1, 1) };
            // A title of only whitespace does not overwrite the task, and neither do the notes and
            // due that the mapping leaves unset. The given status does replace the stored one.
            new TaskMapping { Title = " ", Status = "completed" }.Fill(ref task);

            Assert.Equal("kept", task.Title);
            Assert.Equal("kept notes", task.Notes);
            Assert.Equal(new DateTime(2027, 1, 1), task.Due);
            Assert.Equal("completed", task.Status);
        }
    }
}
