// Stand-ins for the editor's analytics service (IGAService) and its records of the user's
// operations (IUserOperateData), which can't be had here: both write what they are given to the log.
using System;
using MovieMaker.GAService.ITF;
using MovieMaker.Infrastructure.Interfaces;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models;
using MovieMaker.Models.OperationFlow;

namespace MovieMaker.Stubs
{
    public class GAServiceStandIn : IGAService
    {
        private readonly ILog _logger;

        public GAServiceStandIn(ILog logger)
        {
            _logger = logger;
        }

        public void RecordBehavior(object behavior)
        {
            _logger.Log(LogType.Info, "Analytics: " + behavior.GetType().Name);
        }

        /// <summary>
        /// The URL with the tag added as the query parameter "tag".
        /// </summary>
        public string ConvertToUrl(string url, string tag)
        {
            var builder = new UriBuilder(url);
            string query = builder.Query.TrimStart('?');
            builder.Query = (query.Length > 0 ? query + "&" : "") + "tag=" + Uri.EscapeDataString(tag);
            return builder.Uri.ToString();
        }
    }

    public class UserOperateDataStandIn : IUserOperateData
    {
        private readonly ILog _logger;

        public UserOperateDataStandIn(ILog logger)
        {
            _logger = logger;
        }

        public void GeneralOperate(string operate, string description, bool flag)
        {
            _logger.Log(LogType.Info, $"Operation: {operate} - {description} ({flag})");
        }

        public void SourceMateriaOperate(OperateCommand command, string name, string extension, string fileSize, string resolution, string length, string description, MaterialModel material)
        {
            _logger.Log(LogType.Info, $"Operation: {command} {description} {name}{extension} size {fileSize} resolution {resolution} length {length}");
        }
    }
}
