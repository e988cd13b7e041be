/*
 * Handles site user accounts and MQTT access. Web logins compare a SHA-256 hash of the given
 * password with the stored one, record a login log entry, and return the newest active token or a
 * new one, which Logout later deactivates. Profile, password and language changes load the user by
 * id and save through the same context. For the MQTT broker, ValidateConnection accepts either a
 * user name with password or a client id equal to a meter serial number, and stores a
 * ConnectionInfo in the session items. ValidateSubscription reads that entry back to allow only
 * device/ topics for meters the connection may see.
 */
using GW.Basic;
using GW.Basic.Extensions;
using TORDALIN.Local.BLL.Service;
using TORDALIN.Local.DTO;
using ConnectionInfo = TORDALIN.Local.DTO.ConnectionInfo;
using TORDALIN.Local.DTO.User;
using TORDALIN.Local.Models;
using TORDALIN.Local.Models.BLL;
using TORDALIN.Local.Models.Site;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;
using System;
using System.Linq;
using System.Text;

namespace TORDALIN.Local.BLL
{
    public class SiteUserRepository
    {
        private readonly MyContext _myContext;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly LanguageService _lang;

        public SiteUserRepository(MyContext myContext, IHttpContextAccessor httpContextAccessor, LanguageService lang)
        {
            _myContext = myContext;
            _httpContextAccessor = httpContextAccessor;
            _lang = lang;
        }

        public Result<UserTokenDTO> Login(UserLoginDTO dto)
        {
            var r = new Result<UserTokenDTO>();
            var pm = dto.Password.ToSHA256String();
            var user = _myContext.SiteUser.FirstOrDefault(o => o.UserName == dto.UserName);
            // An unknown user name and a wrong password give the same message, so the reply does
            // not show which one failed.
            if (user == null) return r.Return(_lang.GetString("validate.invalid-password"));
            if (user.Password != pm) return r.Return(_lang.GetString("validate.invalid-password"));

            var now = DateTime.Now;
            // LoginCount is raised before the log entry is built, so TotalCount includes this
            // login.
            user.LoginCount += 1;
            user.LastLoginTime = now;
            var headerInfo = _httpContextAccessor.HttpContext.GetHeaderInfo();
            var di = _httpContextAccessor.HttpContext.GetUserDeviceInfo();
            var log = new SiteUserLog()
            {
                LoginIP = _httpContextAccessor.HttpContext.GetUserIp(),
                LoginTime = now,
                TotalCount = user.LoginCount,
                Auto = false,
                Lang = headerInfo.Lang,
                Device = di.Device,
                OS = di.OS,
                Browser = di.Browser
            };
            user.SiteUserLogList.Add(log);

            // The newest active token by AddTime is reused, so repeated logins share one token. A
            // new token with UseCount 1 is created only when none is active, and UseCount is not
            // changed on reuse.
            var token = user.SiteUserTokenList.Where(o => o.Status).OrderByDescending(o => o.AddTime).FirstOrDefault();
            if (token == null)
            {
                token = new SiteUserToken()
                {
                    UserId = user.Id,
                    AddTime = now,
                    LastUseTime = now,
                    Status = true,
                    Token = GW.Basic.Helpers.RandomHelper.GetNewGuidString(),
                    UseCount = 1
                };
                _myContext.Add(token);
            }

            // One SaveChanges stores the counter, the log entry and any new token together.
            _myContext.SaveChanges();

            r.Successful = true;
            r.Data = new UserTokenDTO()
            {
                Token = token.Token,
                Uid = user.Id,
                Username = user.UserName
            };
            return r;
        }

        public Result Logout()
        {
            var r = new Result();

            var ahi = _httpContextAccessor.HttpContext.GetHeaderInfo();
            // The token comes from the request header and must still be active, so a second logout
            // with the same token finds nothing and fails.
            var token = _myContext.SiteUserToken.Include(o => o.SiteUser).FirstOrDefault(o => o.Token == ahi.Token && o.Status == true);
            if (token == null) return r.Return(_lang.GetString("validate.invalid-token"), false);

            // The row is kept but marked inactive, so the next Login creates a fresh token instead
            // of reusing this one.
            token.Status = false;
            token.LogoutTime = DateTime.Now;

            _myContext.SaveChanges();
            r.Successful = true;
            return r;
        }

        public Result ChangePassword(Guid userId, UserPasswordDTO dto)
        {
            var r = new Result();
            var opm = dto.OldPassword.ToSHA256String();
            // The old password is checked in the same query as the id, so a wrong old password and
            // an unknown user give the same reply. The new password is hashed the same way Login
            // compares it.
            var user = _myContext.SiteUser.FirstOrDefault(o => o.Id == userId && o.Password == opm);
            if (user == null) return r.Return(_lang.GetString("validate.invalid-old-password"), false);

            user.Password = dto.Password.ToSHA256String();

            _myContext.SaveChanges();
            r.Successful = true;
            r.Message = _lang.GetString("common.save-ok");
            return r;
        }

        public Result<SiteUser> GetUserInfo(Guid userId)
        {
            var r = new Result<SiteUser>();
            var user = _myContext.SiteUser.FirstOrDefault(o => o.Id == userId);
            if (user == null) return r.Return(_lang.GetString("validate.invalid-token"));

            r.Data = user;
            r.Successful = true;
            return r;
        }

        public Result SaveUser(Guid userId, UserSetDTO dto)
        {
            var r = new Result();
            var user = _myContext.SiteUser.FirstOrDefault(o => o.Id == userId);
            if (user == null) return r.Return(_lang.GetString("validate.invalid-token"), false);

            // Every field is overwritten from the DTO, including UserName, so null DTO values
            // clear the stored ones.
            user.UserName = dto.Username;
            user.Email = dto.Email;
            user.FullName = dto.Fullname;
            user.Phone = dto.Phone;
            user.Address = dto.Address;
            user.Remark = dto.Remark;
            user.Lang = dto.Lang;
            user.TimeZoneInfoId = dto.TimeZoneInfoId;

            _myContext.SaveChanges();

            r.Successful = true;
            r.Message = _lang.GetString("common.save-ok");
            return r;
        }

        public Result SaveLang(Guid userId, string lang = "")
        {
            var r = new Result();
            // The language is checked before any database read, and the default empty string goes
            // through HasLang like any other value.
            if (!_lang.HasLang(lang)) return r.Return(_lang.GetString("user.invalid-lang"), false);

            var user = _myContext.SiteUser.FirstOrDefault(o => o.Id == userId);
            if (user == null) return r.Return(_lang.GetString("validate.invalid-token"), false);

            user.Lang = lang;
            _myContext.SaveChanges();

            r.Successful = true;
            r.Message = _lang.GetString("common.save-ok");
            return r;
        }

        /// <summary>
        /// Runs for each MQTT connect. It sets ReasonCode and, only on success, stores the
        /// ConnectionInfo under SessionKey_ConnectionInfo for ValidateSubscription to read.
        /// </summary>
        public void ValidateConnection(MqttConnectionValidatorContext c)
        {
            var ci = new ConnectionInfo()
            {
                ConnectedTime = DateTime.Now
            };
            // A password selects user login even when a client id is also present. The client id
            // path is taken only without a password.
            if (!string.IsNullOrEmpty(c.Password))
            {
                var pwd = c.Password.ToSHA256String();
                var user = _myContext.SiteUser.Include(o => o.BIZ_MeterInfoList).FirstOrDefault(o => o.UserName == c.Username && o.Password == pwd);
                if (user != null)
                {
                    ci.Type = ConnectionType.UserNameAndPassword;
                    // The user's meters are copied at connect time, so meters added or removed
                    // later are not seen until the client reconnects.
                    ci.User = new MQTTUser()
                    {
                        Id = user.Id,
                        UserName = user.UserName,
                        Meters = user.BIZ_MeterInfoList.Select(o => new Device { Id = o.Id, Name = o.Name, SN = o.SN }).ToList()
                    };

                    c.ReasonCode = MqttConnectReasonCode.Success;
                    c.SessionItems.Add(MyKeyConstants.SessionKey_ConnectionInfo, ci);
                }
                else
                {
                    c.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
                }
            }
            else if(!string.IsNullOrEmpty(c.ClientId))
            {
                ci.Type = ConnectionType.ClientId;
                // The client id must equal a meter SN exactly, and it then serves as the device's
                // SN for subscription checks.
                var meter = _myContext.BIZ_MeterInfo.FirstOrDefault(o => o.SN==c.ClientId);
                if (meter != null)
                {
                    ci.Client = new DTO.Device
                    {
                        Id = meter.Id,
                        Name = meter.Name,
                        SN = c.ClientId
                    };
                    c.ReasonCode = MqttConnectReasonCode.Success;
                    c.SessionItems.Add(MyKeyConstants.SessionKey_ConnectionInfo, ci);
                }
                else
                {
                    c.ReasonCode = MqttConnectReasonCode.ClientIdentifierNotValid;
                }
            }
            else
            {
                c.ReasonCode = MqttConnectReasonCode.ClientIdentifierNotValid;
            }
        }

        public void ValidateSubscription(MqttSubscriptionInterceptorContext c)
        {
            var ci = c.SessionItems[MyKeyConstants.SessionKey_ConnectionInfo] as ConnectionInfo;
            // Only topics shaped like device/{sn}/... are considered. Since the topic starts with
            // "device/", Split yields at least two parts, so index 1 exists. For "device/A1/data",
            // sn is "A1".
            if (ci != null && c.TopicFilter.Topic.StartsWith("device/"))
            {
                // User connections may subscribe to any meter they own. Device connections may
                // subscribe only to their own SN.
                if (ci.Type == ConnectionType.UserNameAndPassword)
                {
                    var sn = c.TopicFilter.Topic.Split('/')[1];
                    if (ci.User.Meters.Any(o => o.SN == sn))
                    {
                        c.AcceptSubscription = true;
                        return;
                    }
                }
                else if(ci.Type==ConnectionType.ClientId)
                {
                    var sn = c.TopicFilter.Topic.Split('/')[1];
                    if (ci.Client.SN == sn)
                    {
                        c.AcceptSubscription = true;
                        return;
                    }
                }
            }

            // Anything not accepted above is rejected, including topics outside device/ and
            // connections whose session item is not a ConnectionInfo.
            c.AcceptSubscription = false;
        }
    }
}
