/*
 * Exposes Google Tasks operations as methods that take and return XML strings. Each method
 * deserializes a TasksRequest, builds and runs one Tasks API request, and serializes the mapped
 * reply. Init creates the shared TasksService from the authentication manager's credentials, and
 * every public method depends on it having run.
 */
using System.Reflection;
using GoogleConnect.Authentication;
using GoogleConnect.Helper;
using Google.Apis.Services;
using Google.Apis.Tasks.v1;
using GoogleConnect.Tasks.Data;


namespace GoogleConnect.Tasks
{
    public class TasksDelegator : GoogleDelegatorBase
    {

        private TasksService _service;

        /// <summary>
        /// A blank request lists task lists with default paging. Only one page is returned, with
        /// its next page token.
        /// </summary>
        public string GetTaskLists(string request)
        {
            TasklistsResource.ListRequest quateZoQuery = _service.Tasklists.List();
            if(!string.IsNullOrWhiteSpace(request))
            {
                XmlUtil.XmlDeserialize<TasksRequest>(request).Fill(ref quateZoQuery);
            }
            return XmlUtil.XmlSerialize(TaskListsMapping.Map(quateZoQuery.Execute()));
        }

        public string GetTasks(string request)
        {
            TasksRequest quateZoRequest = XmlUtil.XmlDeserialize<TasksRequest>(request);
            TasksResource.ListRequest quateZoQuery = this._service.Tasks.List(quateZoRequest.TaskList);
            quateZoRequest.Fill(ref quateZoQuery);
            return XmlUtil.XmlSerialize(TasksMapping.Map(quateZoQuery.Execute()));
        }

        public string CreateTask(string request)
        {
            TasksRequest quateZoRequest = XmlUtil.XmlDeserialize<TasksRequest>(request);
            var task = new Google.Apis.Tasks.v1.Data.Task();
            quateZoRequest.Task.Fill(ref task);
            TasksResource.InsertRequest quateZoQuery = this._service.Tasks.Insert(task, quateZoRequest.TaskList);
            quateZoRequest.Fill(ref quateZoQuery);
            return XmlUtil.XmlSerialize(TaskMapping.Map(quateZoQuery.Execute()));
        }

        /// <summary>
        /// Sends a patch whose body is a fresh Task, so it holds only the fields Fill set. Task.Id
        /// names the task both in the request path and in the body.
        /// </summary>
        public string UpdateTask(string request)
        {
            TasksRequest quateZoRequest = XmlUtil.XmlDeserialize<TasksRequest>(request);
            var task = new Google.Apis.Tasks.v1.Data.Task();
            quateZoRequest.Task.Fill(ref task);
            return XmlUtil.XmlSerialize(TaskMapping.Map(
                _service.Tasks.Patch(task, quateZoRequest.TaskList, quateZoRequest.Task.Id).Execute()));
        }

        public string DeleteTask(string request)
        {
            TasksRequest quateZoRequest = XmlUtil.XmlDeserialize<TasksRequest>(request);
            // Returns the delete request's raw string result rather than XML.
            return _service.Tasks.Delete(quateZoRequest.TaskList, quateZoRequest.Task.Id).Execute();
        }

        protected override bool Init(AuthenticationManager authMgr)
        {
            // ApplicationName is taken from the connector assembly's name.
            this._service = new TasksService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = authMgr.GetUserCredentials(),
                ApplicationName = typeof(GoogleConnector).Assembly.GetName().Name
            });
            if(_service == null)
            {
                return false;
            }
            return true;
        }
    }
}
