// The back-office pages: each lists its records through pager, saves its form through set,
// loads a record into the form through get and deletes through del, all at the page's address.
function crud(columns, json) {
    var form = document.getElementById('form'), msg = document.getElementById('msg');
    function call(query, init) {
        return fetch(location.pathname + '?method=' + query, init).then(function (r) { return r.json(); });
    }
    function fill(record) {
        Array.prototype.forEach.call(form.elements, function (el) {
            var value = record[el.name] == null ? '' : record[el.name];
            if (el.multiple) {
                Array.prototype.forEach.call(el.options, function (o) { o.selected = [].concat(value).indexOf(o.value) >= 0; });
            } else if (el.name) {
                el.value = Array.isArray(value) ? value.join(',') : value;
            }
        });
    }
    function done(r) {
        msg.textContent = r.message;
        if (r.success) {
            fill({});
            load();
        }
    }
    function button(cell, text, click) {
        var b = cell.appendChild(document.createElement('button'));
        b.textContent = text;
        b.onclick = click;
    }
    function load() {
        call('pager&size=100').then(function (pager) {
            var list = document.getElementById('list');
            list.innerHTML = '';
            pager.rows.forEach(function (row) {
                var tr = list.insertRow();
                columns.forEach(function (column) {
                    var cell = tr.insertCell();
                    if (column == 'images') {
                        cell.appendChild(document.createElement('img')).src = row.images.split(',')[0];
                    } else {
                        cell.textContent = row[column];
                    }
                });
                var cell = tr.insertCell();
                button(cell, '编辑', function () { call('get&id=' + row.id).then(fill); });
                button(cell, '删除', function () { call('del&id=' + row.id, { method: 'POST' }).then(done); });
            });
        });
    }
    form.onsubmit = function (e) {
        e.preventDefault();
        var data = {};
        Array.prototype.forEach.call(form.elements, function (el) { if (el.name) data[el.name] = ''; });
        new FormData(form).forEach(function (value, name) { data[name] = data[name] ? data[name] + ',' + value : value; });
        call('set', json ? { method: 'POST', headers: { 'Content-Type': 'application/json' }, body: JSON.stringify(data) } : { method: 'POST', body: new URLSearchParams(data) }).then(done);
    };
    load();
}
