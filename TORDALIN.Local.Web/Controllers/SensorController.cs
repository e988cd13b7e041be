/*
 * Accepts sensor readings over HTTP. It sends each one as JSON to the in-process MQTT server on a
 * topic built from the device SN, then stores it through MeterRepository. The controller returns
 * the repository's result, so the response reflects only the storage step, not the MQTT send.
 */
using Microsoft.AspNetCore.Mvc;
using TORDALIN.Local.Models;
using TORDALIN.Local.BLL.Hubs;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using TORDALIN.Local.BLL;
using GW.Basic;
using TORDALIN.Local.DTO.Place;
using MQTTnet.Server;
using System.Text.Json;

namespace TORDALIN.Local.Web.Controllers
{
    /// <summary>
    /// 传感器接口
    /// </summary>
    [ApiController]
    [ApiVersion("1.0")]
    [Route("api/v{version:apiVersion}/[controller]/[action]")]
    public class SensorController : ControllerBase
    {
        private readonly MyContext _myContext;
        private readonly MeterRepository _meterRepository;
        private readonly IMqttServer _mqttServer;
        private IHubContext<DataHub> _hub;

        /// <summary>
        /// sensorcontroller的构造函数
        /// </summary>
        /// <param name="mycontext"></param>
        /// <param name="meterRepository"></param>
        /// <param name="hub"></param>
        /// <param name="mqttServer"></param>
        public SensorController(MyContext mycontext, MeterRepository meterRepository, IHubContext<DataHub> hub, IMqttServer mqttServer)
        {
            this._myContext = mycontext;
            _meterRepository = meterRepository;
            _hub = hub;
            _mqttServer = mqttServer;
        }

        /// <summary>
        /// 上传数据
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult UploadSensor(UploadDataDTO dto)
        {
            // For SN "A1" the topic is "device/A1/realtime". Publishing starts before UploadData
            // runs, and its outcome is not part of the response.
            _mqttServer.PublishAsync("device/" + dto.SN + "/realtime", System.Text.Json.JsonSerializer.Serialize(dto));
            // UploadData receives the same dto that was serialized for MQTT, so subscribers and
            // storage see identical values.
            var rt = _meterRepository.UploadData(dto);
            return new JsonResult(rt);
        }
    }
}
