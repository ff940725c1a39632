/*
 * Defines the XML shapes for Google Tasks. Mapping classes turn API task lists and tasks into
 * serializable objects, and a request class carries the caller's options. The delegator
 * deserializes a TasksRequest, uses TaskMapping.Fill to build the API Task body, and uses the
 * TasksRequest.Fill overloads to copy paging, filter and placement options onto the matching API
 * request. It then maps the API reply back through the Map methods. Fill copies in the opposite
 * direction from Map and leaves out some fields, so a round trip does not carry every value.
 */
using GoogleConnect.Helper;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
namespace GoogleConnect.Tasks.Data
{
    [XmlRoot("tasklists")]
    public class TaskListsMapping
    {
        [XmlElement("nextpagetoken")]
        public string NextPageToken { get; set; }
        [XmlElement("tasklist")]
        public List<TaskListMapping> TaskLists { get; set; }

        /// <summary>
        /// Uses the list the constructor created; each API task list becomes one tasklist element,
        /// in API order.
        /// </summary>
        public static TaskListsMapping Map(Google.Apis.Tasks.v1.Data.TaskLists tasklists)
        {
            var retVal = new TaskListsMapping();
            retVal.NextPageToken = tasklists.NextPageToken;
            foreach(var tasklist in tasklists.Items)
            {
                retVal.TaskLists.Add(TaskListMapping.Map(tasklist));
            }
            return retVal;
        }

        public TaskListsMapping()
        {
            TaskLists = new List<TaskListMapping>();
        }
    }

    [XmlRoot("tasklist")]
    public class TaskListMapping
    {
        [XmlElement("id")]
        public string Id { get; set; }
        [XmlElement("title")]
        public string Title { get; set; }
        [XmlElement("selflink")]
        public string SelfLink { get; set; }
        [XmlElement("updated")]
        public DateTime? Updated { get; set; }

        public static TaskListMapping Map(Google.Apis.Tasks.v1.Data.TaskList entry)
        {
            return new TaskListMapping()
            {
                Id = entry.Id,
                Title = entry.Title,
                SelfLink = entry.SelfLink,
                Updated = entry.Updated
            };
        }

    }

    [XmlRoot("tasks")]
    public class TasksMapping
    {
        [XmlElement("nextpagetoken")]
        public string NextPageToken { get; set; }
        [XmlElement("task")]
        public List<TaskMapping> Tasks { get; set; }

        public static TasksMapping Map(Google.Apis.Tasks.v1.Data.Tasks tasks)
        {
            var retVal = new TasksMapping();
            retVal.NextPageToken = tasks.NextPageToken;

            // Unlike TaskListsMapping, Tasks stays null when the reply has no items, so the XML
            // then has no task elements.
            if (tasks.Items != null)
            {
                retVal.Tasks = new List<TaskMapping>();
                foreach (var quateZoTask in tasks.Items)
                {
                    retVal.Tasks.Add(TaskMapping.Map(quateZoTask));
                }
            }
            return retVal;
        }

    }

    [XmlRoot("task")]
    public class TaskMapping
    {
        [XmlElement("id")]
        public string Id { get; set; }
        [XmlElement("title")]
        public string Title { get; set; }
        [XmlElement("updated")]
        public DateTime? Updated { get; set; }
        [XmlElement("selflink")]
        public string SelfLink { get; set; }
        [XmlElement("parent")]
        public string Parent { get; set; }
        [XmlElement("position")]
        public string Position { get; set; }
        [XmlElement("notes")]
        public string Notes { get; set; }
        [XmlElement("status")]
        public string Status { get; set; }
        [XmlElement("due")]
        public DateTime? Due { get; set; }
        [XmlElement("completed")]
        public DateTime? Completed { get; set; }
        [XmlElement("deleted")]
        public bool? Deleted { get; set; }

        public static TaskMapping Map(Google.Apis.Tasks.v1.Data.Task task)
        {
            var retVal = new TaskMapping();
            retVal.Id = task.Id;
            retVal.Title = task.Title;
            retVal.Updated = task.Updated;
            retVal.SelfLink = task.SelfLink;
            retVal.Parent = task.Parent;
            retVal.Position = task.Position;
            retVal.Notes = task.Notes;
            retVal.Status = task.Status;
            retVal.Due = task.Due;
            retVal.Completed = task.Completed;
            // Deleted is always written as true or false, with an absent flag read as false.
            if(task.Deleted.HasValue)
            {
                retVal.Deleted = task.Deleted;
            }
            else
            {
                retVal.Deleted = false;
            }
            

            return retVal;
        }

        /// <summary>
        /// Copies onto the API task only the string fields that are not blank and the dates that
        /// have a value, so a blank field in the request never clears a value already on the
        /// target. Updated and SelfLink are never copied. For example, a request with only a title
        /// leaves every other field as it was, which is null on the new task the delegator passes
        /// in.
        /// </summary>
        public void Fill(ref Google.Apis.Tasks.v1.Data.Task task)
        {
            if (!string.IsNullOrWhiteSpace(Id))
            {
                task.Id = Id;
            }
            if (!string.IsNullOrWhiteSpace(Title))
            {
                task.Title = Title;
            }
            if(!string.IsNullOrWhiteSpace(Parent))
            {
                task.Parent = Parent;
            }
            if (!string.IsNullOrWhiteSpace(Position))
            {
                task.Position = Position;
            }
            if (!string.IsNullOrWhiteSpace(Notes))
            {
                task.Notes = Notes;
            }
            if (!string.IsNullOrWhiteSpace(Status))
            {
                task.Status = Status;
            }
            if (Due.HasValue)
            {
                task.Due = Due;
            }
            if (Completed.HasValue)
            {
                task.Completed = Completed;
            }
            // Deleted is copied even when null, unlike the fields above.
            task.Deleted = Deleted;
            
        }
    }

    /// <summary>
    /// One request shape serves every task call. Each call reads only the fields it needs, such as
    /// TaskList for the target list and Task for the body.
    /// </summary>
    [XmlRoot("request")]
    public class TasksRequest
    {
        [XmlElement("maxresults")]
        public long? MaxResults { get; set; }
        [XmlElement("pagetoken")]
        public string PageToken { get; set; }
        [XmlElement("tasklist")]
        public string TaskList { get; set; }
        [XmlElement("parent")]
        public string Parent { get; set; }
        [XmlElement("previous")]
        public string Previous { get; set; }
        [XmlElement("showhidden")]
        public bool? ShowHidden { get; set; }

        /// <summary>
        /// The due, completed and updated bounds stay strings and are passed through unparsed, so
        /// their format is whatever the caller sends.
        /// </summary>
        [XmlElement("duemax")]
        public string DueMax { get; set; }
        [XmlElement("duemin")]
        public string DueMin { get; set; }
        [XmlElement("completedmax")]
        public string CompletedMax { get; set; }
        [XmlElement("completedmin")]
        public string CompletedMin { get; set; }
        [XmlElement("showcompleted")]
        public bool? ShowCompleted { get; set; }
        [XmlElement("showdeleted")]
        public bool? ShowDeleted { get; set; }
        [XmlElement("updatedmin")]
        public string UpdatedMin { get; set; }
        [XmlElement("task")]
        public TaskMapping Task { get; set; }

        /// <summary>
        /// Task lists support only paging, so only the page size and page token are copied; a null
        /// value leaves that parameter unset.
        /// </summary>
        public void Fill(ref Google.Apis.Tasks.v1.TasklistsResource.ListRequest request)
        {
            request.MaxResults = MaxResults;
            request.PageToken = PageToken;
        }

        /// <summary>
        /// Copies every list filter straight across, nulls included, so leaving an element out of
        /// the request XML leaves that filter unset.
        /// </summary>
        public void Fill(ref Google.Apis.Tasks.v1.TasksResource.ListRequest request)
        {
            request.MaxResults = MaxResults;
            request.PageToken = PageToken;

            request.DueMax = DueMax;
            request.DueMin = DueMin;

            request.ShowHidden = ShowHidden;
            request.ShowCompleted = ShowCompleted;
            request.ShowDeleted = ShowDeleted;

            request.CompletedMax = CompletedMax;
            request.CompletedMin = CompletedMin;
            request.UpdatedMin = UpdatedMin;
        }

        /// <summary>
        /// Parent and Previous place the new task under a parent task and after a sibling.
        /// </summary>
        public void Fill(ref Google.Apis.Tasks.v1.TasksResource.InsertRequest request)
        {
            request.Parent = Parent;
            request.Previous = Previous;
        }
    }

}
