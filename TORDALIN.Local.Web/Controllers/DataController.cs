/*
 * Serves a file's raw bytes as a PNG for an id taken from the route, reading only from data/images
 * under the process's current working directory and answering 404 when the id resolves outside
 * that folder or names no file.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Text.Json;
using System.IO;
using System.ComponentModel.DataAnnotations;
using TORDALIN.Local.DTO;
using TORDALIN.Local.Models;
using TORDALIN.Local.BLL;
using TORDALIN.Local.BLL.Service;
using TORDALIN.Local.Models.BLL;
using Microsoft.EntityFrameworkCore;
using Quartz.Impl.AdoJobStore;
using System.Net.Mime;
using MQTTnet.AspNetCore.AttributeRouting;
using JsonSerializer = System.Text.Json.JsonSerializer;
using GW.Basic;

namespace TORDALIN.Local.Web.Controllers
{
    [ApiExplorerSettings(IgnoreApi = true)]
    [Route("[controller]/[action]")]
    public class DataController : Controller
    {
        [Route("{id}")]
        public ActionResult Images(string id)
        {
            var currentDir = Directory.GetCurrentDirectory();
            var baseDir = Path.GetFullPath(Path.Combine(currentDir, "data", "images"));
            var path = Path.GetFullPath(Path.Combine(baseDir, id ?? string.Empty));
            // Requiring the base path plus a separator rejects ids such as "../x.png" that resolve
            // to data/x.png, sibling folders like images2, and an empty id that resolves to the
            // folder itself.
            if (!path.StartsWith(baseDir + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                return NotFound();
            }
            if (!System.IO.File.Exists(path))
            {
                return NotFound();
            }
            var image = System.IO.File.ReadAllBytes(path);
            return File(image, "image/png");

        }
    }
}
