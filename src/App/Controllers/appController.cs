/*
 * Serves the back-office actions for goods, goods groups and banners. Each action reads `method`
 * and branches to pager, set, get or del; any other value renders the action's view. Every query
 * and write is scoped by _wkey, so a record under another wkey reads as missing. Pager branches
 * count the filtered rows and then fetch one ordered page. Set branches validate input, then
 * insert with an id from MyContext.NewId or update, and report success only when SaveChanges
 * writes at least one row.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc;
using Wlniao;
using Wlniao.i;
using Newtonsoft.Json;
using static Wlniao.XServer.XStorage;

namespace App.Controllers
{
    public class appController : iController
    {
        /// <summary>
        /// One context per controller instance, used by the set, get and del branches; it lives
        /// until Dispose below releases it.
        /// </summary>
        protected Models.MyContext db = new Models.MyContext();
        /// <summary>
        /// Disposes the shared context before the base cleanup, so its connection is released
        /// together with the controller.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            db.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// 订单管理
        /// </summary>
        /// <returns></returns>
        public IActionResult order()
        {
            return View();
        }
        /// <summary>
        /// 商品管理
        /// </summary>
        /// <returns></returns>
        public IActionResult goods()
        {
            // method selects the operation; any value other than pager, set, get or del falls
            // through to the goods view.
            if (method == "pager")
            {
                // The pager branch opens its own context, which shadows the field db and is
                // disposed when this branch returns.
                using var db = new Models.MyContext();
                var wpager = new Wlniao.Data.Pager<object>()
                {
                    page = GetRequestInt("page"),
                    size = GetRequestInt("size"),
                };
                var key = GetRequest("key", "");
                var tag = GetRequest("tag", "");
                var orderby = GetRequest("orderby", "");
                // Only a case-insensitive asc keeps ascending order; an empty or any other value
                // sorts descending, e.g. ASC gives asc while xyz gives desc.
                var ordersort = GetRequest("ordersort", "").ToLower() == "asc" ? "asc" : "desc";
                try
                {
                    // Starts from the wkey scope, so the optional search conditions added below
                    // can only narrow it and never reach rows of another wkey.
                    Expression<Func<Models.Goods, bool>> expression = a => a.wkey == _wkey;
                    if (!string.IsNullOrEmpty(key))
                    {
                        // key and tag are optional; each non-empty one adds a substring condition,
                        // so with key=tea and tag=new a row must match both name and tags.
                        expression = expression.And(a => a.name.Contains(key));
                    }
                    if (!string.IsNullOrEmpty(tag))
                    {
                        expression = expression.And(a => a.tags.Contains(tag));
                    }
                    // Total is counted with the same filter before paging, so the client gets the
                    // full match count alongside a single page of rows.
                    wpager.total = db.Goods.Where(expression).Count();
                    // Sorts by the requested column, defaulting to weight, then skips by the
                    // pager's skip value and takes size rows.
                    foreach (var info in db.Goods.Where(expression).GetOrderQuery(new KeyValuePair<string, string>(string.IsNullOrEmpty(orderby) ? "weight" : orderby, ordersort)).Skip(wpager.skip).Take(wpager.size).ToList())
                    {
                        // Rows are projected for display: price 12.5 becomes 12.50, weight 0 shows
                        // as -, images become full URLs and update is formatted from its Unix
                        // time.
                        wpager.rows.Add(new
                        {
                            id = info.id,
                            name = info.name,
                            price = info.price.ToString("F2"),
                            tags = info.tags,
                            brand = info.brand,
                            barcode = info.barcode,
                            customno = info.customno,
                            images = ConvertUrlToFullUrl(info.images),
                            weight = info.weight == 0 ? "-" : info.weight.ToString(),
                            state = info.state,
                            update = Wlniao.DateTools.FormatUnix(info.update, "yyyy年MM月dd日"),
                        });
                    }
                }
                catch (Exception ex)
                {
                    // A query failure is reported in message; total and rows keep whatever was
                    // filled before the exception, and the pager is still returned as JSON.
                    wpager.message = ex.Message;
                }
                return Json(wpager);
            }
            else if (method == "set")
            {
                // Set reads the raw request body, expected to be a JSON object whose values are
                // strings.
                var post = GetPostString();
                if (string.IsNullOrEmpty(post))
                {
                    return Json(new MessageResponse<string>("未获取到商品信息，请重新提交"));
                }
                // GetValueOrDefault yields null for a missing key, so an absent name, price or
                // images fails the checks below, and other absent fields are assigned as null.
                var pms = JsonConvert.DeserializeObject<Dictionary<string, string>>(post);
                var id = pms.GetValueOrDefault("id");
                var name = pms.GetValueOrDefault("name");
                var images = pms.GetValueOrDefault("images");
                var content = pms.GetValueOrDefault("content");
                var sprice = pms.GetValueOrDefault("price");
                double fprice = 0;
                if (string.IsNullOrEmpty(name))
                {
                    return Json(new MessageResponse<string>("商品名称不能为空，请填写"));
                }
                // Price must be present and parse as a double; 9.9 passes, while abc returns the
                // price error.
                if (string.IsNullOrEmpty(sprice))
                {
                    return Json(new MessageResponse<string>("商品价格不能为空，请填写"));
                }
                else if (!double.TryParse(sprice, out fprice))
                {
                    return Json(new MessageResponse<string>("销售价格填写错误，请重新填写"));
                }
                if (string.IsNullOrEmpty(images))
                {
                    return Json(new MessageResponse<string>("商品图片暂未上传，请上传"));
                }
                // A non-empty id means edit: the record is looked up within the wkey scope, and no
                // match returns the invalid-record error instead of creating a new record.
                var vm = string.IsNullOrEmpty(id) ? null : db.Goods.Where(a => a.id == id && a.wkey == _wkey).FirstOrDefault();
                if (vm == null)
                {
                    if (string.IsNullOrEmpty(id))
                    {
                        // A blank id creates a new record under the current wkey with owner set to
                        // an empty string; its id is assigned just before saving.
                        vm = new Models.Goods();
                        vm.wkey = _wkey;
                        vm.owner = "";
                    }
                    else
                    {
                        return Json(new MessageResponse<string>("要编辑的记录无效，请重新选择"));
                    }
                }
                vm.name = name;
                vm.price = fprice;
                vm.tags=pms.GetValueOrDefault("tags");
                vm.brand=pms.GetValueOrDefault("brand");
                vm.barcode= pms.GetValueOrDefault("barcode");
                vm.customno= pms.GetValueOrDefault("customno");
                vm.category = pms.GetValueOrDefault("category");
                // Images and content are converted to storage form here; get and pager convert
                // them back with the FullUrl helpers when reading.
                vm.images = ConvertUrlToStorage(images);
                vm.content = ConvertHtmlToStorage(content);
                // Weight and state arrive as text and are converted to integers; update is stamped
                // with the current Unix time on every save, new or edited.
                vm.weight = Wlniao.Convert.ToInt(pms.GetValueOrDefault("weight"));
                vm.state = Wlniao.Convert.ToInt(pms.GetValueOrDefault("state"));
                vm.update = Wlniao.DateTools.GetUnix();
                // Only a new record still has an empty id here, so this check splits insert from
                // update.
                if (string.IsNullOrEmpty(vm.id))
                {
                    vm.id = Models.MyContext.NewId();
                    db.Add(vm);
                }
                else
                {
                    db.Update(vm);
                }
                // Success means at least one row was written; zero affected rows returns the
                // failure message.
                if (db.SaveChanges() > 0)
                {
                    return Json(new StatusResponse<bool, string>(true, "操作成功，商品信息已保存"));
                }
                else
                {
                    return Json(new MessageResponse<string>("操作失败，商品信息未保存"));
                }
            }
            else if (method == "get")
            {
                // get and del read id from the request and match it together with _wkey, so an id
                // belonging to another wkey returns the not-found message.
                var id = GetRequest("id", "");
                var go = db.Goods.Where(a => a.id == id && a.wkey == _wkey).FirstOrDefault();
                if (go == null)
                {
                    return Json(new MessageResponse<string>("数据加载失败"));
                }
                else {
                    // Tags come back as an array split on commas, e.g. a,b gives two entries,
                    // whereas the pager returns them as one string; content has its HTML converted
                    // back for display.
                    var obj = new
                    {
                        id = go.id,
                        name = go.name,
                        price = go.price.ToString("F2"),
                        tags=go.tags.SplitBy(","),
                        brand = go.brand,
                        barcode=go.barcode,
                        customno = go.customno,
                        content = ConvertHtmlToFullUrl(go.content),
                        images = ConvertUrlToFullUrl(go.images),
                        weight = go.weight == 0 ? "-" : go.weight.ToString(),
                        state = go.state,
                        update = Wlniao.DateTools.FormatUnix(go.update, "yyyy年MM月dd日"),
                    };
                    return Json(obj);
                }
            }
            else if (method == "del")
            {
                var id = GetRequest("id", "");
                var go = db.Goods.Where(a => a.id == id && a.wkey == _wkey).FirstOrDefault();
                if (go == null)
                {
                    return Json(new MessageResponse<string>("您选择的商品记录无效，请重新选择"));
                }
                else
                {
                    // Removes only this goods record; which message is returned depends on whether
                    // SaveChanges reports a written row.
                    db.Remove(go);
                    if (db.SaveChanges() > 0)
                    {
                        return Json(new StatusResponse<bool, string>(true, "操作成功，商品记录已删除"));
                    }
                    else
                    {
                        return Json(new MessageResponse<string>("操作失败，商品记录未删除"));
                    }
                }
            }
            else
            {
                return View();
            }
        }
        /// <summary>
        /// 商品分组
        /// </summary>
        /// <returns></returns>
        public IActionResult group()
        {
            // id is read once for every branch; in set, a blank id means add and a non-blank id
            // means edit.
            var id = GetRequest("id", "");
            if (method == "pager")
            {
                using var db = new Models.MyContext();
                var wpager = new Wlniao.Data.Pager<object>()
                {
                    page = GetRequestInt("page"),
                    size = GetRequestInt("size"),
                };
                var key = GetRequest("key", "");
                var orderby = GetRequest("orderby", "");
                var ordersort = GetRequest("ordersort", "").ToLower() == "asc" ? "asc" : "desc";
                try
                {
                    Expression<Func<Models.Group, bool>> expression = a => a.wkey == _wkey;
                    if (!string.IsNullOrEmpty(key))
                    {
                        expression = expression.And(a => a.name.Contains(key));
                    }
                    wpager.total = db.Group.Where(expression).Count();
                    // Groups default to ordering by sort, and follow the same asc/desc rule as
                    // goods.
                    foreach (var g in db.Group.Where(expression).GetOrderQuery(new KeyValuePair<string, string>(string.IsNullOrEmpty(orderby) ? "sort" : orderby, ordersort)).Skip(wpager.skip).Take(wpager.size).ToList())
                    {
                        // A sort value of 0 is shown as -.
                        wpager.rows.Add(new
                        {
                            id = g.id,
                            name = g.name,
                            sort = g.sort == 0 ? "-" : g.sort.ToString(),
                        });
                    }
                }
                catch (Exception ex)
                {
                    wpager.message = ex.Message;
                }
                return Json(wpager);
            }
            else if (method == "set")
            {
                var name = GetRequest("name", "");
                if (string.IsNullOrEmpty(name))
                {
                    return Json(new MessageResponse<string>("分组名称不能为空，请填写"));
                }
                // Set first looks for a group with this name in the wkey scope, which keeps group
                // names unique per wkey.
                var vm = db.Group.Where(a => a.wkey == _wkey && a.name == name).FirstOrDefault();
                // No group has this name yet: a blank id adds a new group, otherwise the group
                // with that id is renamed and its sort updated.
                if (vm == null)
                {
                    if (string.IsNullOrEmpty(id))
                    {
                        vm = new Models.Group();
                        vm.id = Models.MyContext.NewId();
                        vm.wkey = _wkey;
                        vm.name = name;
                        vm.sort = GetRequestInt("sort");
                        db.Add(vm);
                    }
                    else
                    {
                        // Editing loads the group by id; if that group is gone, the edit is
                        // rejected.
                        vm = db.Group.Where(a => a.wkey == _wkey && a.id == id).FirstOrDefault();
                        if (vm == null)
                        {
                            return Json(new MessageResponse<string>("要编辑的分组无效，请重新选择"));
                        }
                        vm.name = name;
                        vm.sort = GetRequestInt("sort");
                        db.Update(vm);
                    }
                }
                else if (vm.id != id)
                {
                    // The name belongs to a different group, e.g. adding Fruit with a blank id
                    // when Fruit already exists, or renaming group A to group B's name, so the
                    // save is refused.
                    return Json(new MessageResponse<string>("分组“" + name + "”已存在，请勿重复添加"));
                }
                else
                {
                    // Same name and same id: only the sort value changes.
                    vm.sort = GetRequestInt("sort");
                    db.Update(vm);
                }
                if (db.SaveChanges() > 0)
                {
                    return Json(new StatusResponse<bool, string>(true, "操作成功，商品分组已保存"));
                }
                else
                {
                    return Json(new MessageResponse<string>("操作失败，商品分组未保存"));
                }
            }
            else if (method == "get")
            {
                var info = db.Group.Where(a => a.id == id && a.wkey == _wkey).FirstOrDefault();
                if (info == null)
                {
                    return Json(new MessageResponse<string>("数据加载失败"));
                }
                // The group entity is returned as it is, with all of its fields.
                return Json(info);
            }
            else if (method == "del")
            {
                var info = db.Group.Where(a => a.id == id && a.wkey == _wkey).FirstOrDefault();
                if (info == null)
                {
                    return Json(new MessageResponse<string>("您选择的分组无效，请重新选择"));
                }
                else
                {
                    db.Remove(info);
                    if (db.SaveChanges() > 0)
                    {
                        return Json(new StatusResponse<bool, string>(true, "操作成功，商品分组已删除"));
                    }
                    else
                    {
                        return Json(new MessageResponse<string>("操作失败，商品分组未删除"));
                    }
                }
            }
            else
            {
                return View();
            }
        }
        
        /// <summary>
        /// 广告投放
        /// </summary>
        /// <returns></returns>
        public IActionResult banner()
        {
            var id = GetRequest("id", "");
            if (method == "pager")
            {
                using var db = new Models.MyContext();
                var wpager = new Wlniao.Data.Pager<object>()
                {
                    page = GetRequestInt("page"),
                    size = GetRequestInt("size"),
                };
                var key = GetRequest("key", "");
                var orderby = GetRequest("orderby", "");
                var ordersort = GetRequest("ordersort", "").ToLower() == "asc" ? "asc" : "desc";
                try
                {
                    Expression<Func<Models.Banner, bool>> expression = a => a.wkey == _wkey;
                    if (!string.IsNullOrEmpty(key))
                    {
                        // Banner search matches key against title; the default order is sort, with
                        // the same asc/desc rule.
                        expression = expression.And(a => a.title.Contains(key));
                    }
                    wpager.total = db.Banner.Where(expression).Count();
                    foreach (var info in db.Banner.Where(expression).GetOrderQuery(new KeyValuePair<string, string>(string.IsNullOrEmpty(orderby) ? "sort" : orderby, ordersort)).Skip(wpager.skip).Take(wpager.size).ToList())
                    {
                        // create, not an update time, is shown as the date; sort 0 shows as -.
                        wpager.rows.Add(new
                        {
                            id = info.id,
                            title = info.title,
                            images = ConvertUrlToFullUrl(info.images),
                            action = info.action,
                            position = info.position,
                            sort = info.sort == 0 ? "-" : info.sort.ToString(),
                            state = info.state,
                            create = Wlniao.DateTools.FormatUnix(info.create, "yyyy年MM月dd日"),
                        });
                    }
                }
                catch (Exception ex)
                {
                    wpager.message = ex.Message;
                }
                return Json(wpager);
            }
            else if (method == "set")
            {
                // Banner fields come from request parameters, not from a JSON body as in goods
                // set.
                var title = GetRequest("title", "");
                var images = GetRequest("images", "");
                if (string.IsNullOrEmpty(title))
                {
                    return Json(new MessageResponse<string>("广告标题不能为空，请填写"));
                }
                if (string.IsNullOrEmpty(images))
                {
                    return Json(new MessageResponse<string>("广告图片暂未上传，请上传"));
                }
                var vm = string.IsNullOrEmpty(id) ? null : db.Banner.Where(a => a.id == id && a.wkey == _wkey).FirstOrDefault();
                if (vm == null)
                {
                    if (string.IsNullOrEmpty(id))
                    {
                        // create is stamped only for new banners, so edits keep their first create
                        // time.
                        vm = new Models.Banner();
                        vm.wkey = _wkey;
                        vm.create = Wlniao.DateTools.GetUnix();
                    }
                    else
                    {
                        return Json(new MessageResponse<string>("要编辑的记录无效，请重新选择"));
                    }
                }
                vm.title = title;
                vm.images = ConvertUrlToStorage(images);
                // action, position, sort and state are overwritten on every save; action becomes
                // an empty string when absent.
                vm.action = GetRequest("action", "");
                vm.position = GetRequestInt("position");
                vm.sort = GetRequestInt("sort");
                vm.state = GetRequestInt("state");
                
                if (string.IsNullOrEmpty(vm.id))
                {
                    vm.id = Models.MyContext.NewId();
                    db.Add(vm);
                }
                else
                {
                    db.Update(vm);
                }
                if (db.SaveChanges() > 0)
                {
                    return Json(new StatusResponse<bool, string>(true, "操作成功，广告设置已保存"));
                }
                else
                {
                    return Json(new MessageResponse<string>("操作失败，广告设置未保存"));
                }
            }
            else if (method == "get")
            {
                var info = db.Banner.Where(a => a.id == id && a.wkey == _wkey).FirstOrDefault();
                if (info == null)
                {
                    return Json(new MessageResponse<string>("数据加载失败"));
                }
                // Images are converted to a full URL on the loaded entity before returning; no
                // SaveChanges follows in this branch, so the stored value keeps its storage form.
                if (!string.IsNullOrEmpty(info.images))
                {
                    info.images = ConvertUrlToFullUrl(info.images);
                }
                return Json(info);
            }
            else if (method == "del")
            {
                var info = db.Banner.Where(a => a.id == id && a.wkey == _wkey).FirstOrDefault();
                if (info == null)
                {
                    return Json(new MessageResponse<string>("您选择的投放记录无效，请重新选择"));
                }
                else
                {
                    db.Remove(info);
                    if (db.SaveChanges() > 0)
                    {
                        return Json(new StatusResponse<bool, string>(true, "操作成功，广告投放已删除"));
                    }
                    else
                    {
                        return Json(new MessageResponse<string>("操作失败，广告投放未删除"));
                    }
                }
            }
            else
            {
                return View();
            }
        }
    }
}
