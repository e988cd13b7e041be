/*
 * Handles MQTT publishes from devices through attribute routing. Each handler first logs the
 * publish. It then requires the session's ConnectionInfo to be a client-id connection whose client
 * serial number equals the {sn} topic segment. It decodes the UTF-8 JSON payload and hands an
 * UploadDataDTO to MeterRepository.UploadData. A failed check, a failed upload or any exception
 * ends in BadMessage, and Ok is returned only when the upload reports success. Topics that match
 * no specific route fall to the catch-all handler, which logs them and rejects them.
 */
using TORDALIN.Local.BLL;
using TORDALIN.Local.BLL.Service;
using TORDALIN.Local.DTO;
using TORDALIN.Local.DTO.Place;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using MQTTnet.AspNetCore.AttributeRouting;
using System;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace TORDALIN.Local.Web.Controllers
{
    [MqttController]
    [MqttRoute("")]
    public class DeviceController : MqttBaseController
    {
        private readonly ILogger<DeviceController> _logger;
        private readonly MQTTLogService _mqttLogService;
        private readonly MeterRepository _meterRepository;
        public DeviceController(ILogger<DeviceController> logger, MQTTLogService mqttLogService, MeterRepository meterRepository)
        {
            _logger = logger;
            _mqttLogService = mqttLogService;
            _meterRepository = meterRepository;
        }

        /// <summary>
        /// device/{sn}/realtime
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        [MqttRoute("device/{sn}/realtime")]
        public Task Realtime(string sn)
        {
            _mqttLogService.LogPublish(this.MqttContext, true);
            try
            {
                // The as cast yields null when the stored item is not a ConnectionInfo, and that
                // leads to BadMessage.
                var conn = MqttContext.SessionItems[MyKeyConstants.SessionKey_ConnectionInfo] as ConnectionInfo;
                // A device may publish only under its own serial number: a client connected as SN
                // A that publishes to device/B/realtime is rejected.
                if (conn != null && conn.Type == ConnectionType.ClientId && conn.Client.SN == sn)
                {
                    string payload = Encoding.UTF8.GetString(MqttContext.ApplicationMessage.Payload);
                    var dto = JsonSerializer.Deserialize<UploadDataDTO>(payload);
                    // The SN inside the payload must also agree with the topic, so the body and
                    // the topic cannot name different devices.
                    if (dto != null && dto.SN == sn)
                    {
                        var r = _meterRepository.UploadData(dto);
                        if (r.Successful)
                        {
                            return Ok();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "realtime");
            }
            return BadMessage();
        }
        /// <summary>
        /// Catch-all for any topic not matched by the routes above; it passes false to LogPublish,
        /// where the routed handlers pass true.
        /// </summary>
        [MqttRoute("{*other}")]
        public Task Other()
        {
            _mqttLogService.LogPublish(this.MqttContext, false);
            return BadMessage();
        }

        /// <summary>
        /// device/{sn}/tele/SENSOR
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        [MqttRoute("device/{sn}/tele/SENSOR")]
        public Task tasmota_upload(string sn)
        {
            _mqttLogService.LogPublish(this.MqttContext, true);
            try
            {
                var conn = MqttContext.SessionItems[MyKeyConstants.SessionKey_ConnectionInfo] as ConnectionInfo;
                if (conn != null && conn.Type == ConnectionType.ClientId && conn.Client.SN == sn)
                {
                    string payload = Encoding.UTF8.GetString(MqttContext.ApplicationMessage.Payload);
                    var dto = JsonSerializer.Deserialize<TasmotaUploadDataDTO>(payload);
                    if (dto != null)
                    {
                        // Maps the ENERGY block into the same seven-slot array used by Realtime:
                        // voltage, current, power, total, a fixed 0 in slot 4, frequency and
                        // factor. A payload without ENERGY throws here and is caught, giving
                        // BadMessage.
                        var dto2 = new UploadDataDTO()
                        {
                            SN = sn,
                            Data = new decimal?[7] { dto.ENERGY.Voltage, dto.ENERGY.Current, dto.ENERGY.Power, dto.ENERGY.Total, 0, dto.ENERGY.Frequency, dto.ENERGY.Factor }
                        };
                        var r = _meterRepository.UploadData(dto2);
                        if (r.Successful)
                        {
                            return Ok();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "realtime");
            }
            return BadMessage();
        }
    }
}
