/*
 * Lets the signed-in user list, read, add, update and delete extension records, passing
 * SiteUser.Id as the first argument of every repository call. Repository results go back as JSON,
 * and ExtensionGet first maps the entity to ExtensionGetDTO with AutoMapper.
 */
using System;
using System.ComponentModel.DataAnnotations;
using AutoMapper;
using Microsoft.AspNetCore.Mvc;
using TORDALIN.Local.BLL;
using TORDALIN.Local.BLL.Service;
using TORDALIN.Local.DTO.Place;

namespace TORDALIN.Local.Web.Controllers
{
    /// <summary>
    /// Extensions of the user's places, such as the PVOutput link
    /// </summary>
    [ApiController]
    [ApiVersion("1.0")]
    [Route("api/v{version:apiVersion}/[controller]/[action]")]
    public class ExtensionController : MyControllerBase
    {
        private readonly ExtensionRepository _extensionRepository;
        private readonly IMapper _map;

        /// <summary>
        /// ExtensionController的构造函数
        /// </summary>
        public ExtensionController(ExtensionRepository extensionRepository, IMapper map, LanguageService lang) : base(lang)
        {
            _extensionRepository = extensionRepository;
            _map = map;
        }

        /// <summary>
        /// 返回扩展列表，附带机构名称
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult ExtensionList()
        {
            var rt = _extensionRepository.ListWithPlace(SiteUser.Id);
            return new JsonResult(rt);
        }

        /// <summary>
        /// 根据扩展的id返回扩展的信息
        /// </summary>
        /// <param name="id">扩展的id</param>
        /// <returns></returns>
        [HttpGet, Route("/api/v{version:apiVersion}/[controller]/Extension/{id}")]
        public ActionResult ExtensionGet(Guid? id)
        {
            // This absolute route and the controller template plus {id} used by the POST and
            // DELETE actions both give api/v1.0/Extension/Extension/{id}, so the HTTP verb alone
            // picks the action.
            var rt = _extensionRepository.Get(SiteUser.Id, id);
            return new JsonResult(rt.ChangeData(_map.Map<ExtensionGetDTO>(rt.Data)));
        }

        /// <summary>
        /// 增加（id为空时）或更新扩展
        /// </summary>
        /// <param name="id">扩展的id</param>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost, Route("{id}")]
        public ActionResult Extension([Required] ExtensionSetDTO dto, Guid? id)
        {
            // A missing id and Guid.Empty are both treated as a new record, and any other id goes
            // to Update.
            if (id == null || id == Guid.Empty)
            {
                return new JsonResult(_extensionRepository.Add(SiteUser.Id, dto));
            }
            return new JsonResult(_extensionRepository.Update(SiteUser.Id, id, dto));
        }

        /// <summary>
        /// 删除扩展
        /// </summary>
        /// <param name="id">扩展的id</param>
        /// <returns></returns>
        [HttpDelete, Route("{id}")]
        public ActionResult Extension([Required] Guid? id)
        {
            // The repository's result is returned unchanged, whatever its outcome.
            var rt = _extensionRepository.Delete(SiteUser.Id, id);
            return new JsonResult(rt);
        }
    }
}
