// Calls the review host's API. The route and field names are the placeholder values of the
// StringTable members the router reads (GetString37 to GetString44); the token comes along in
// the page's own query string.
var query = location.search;
var msg = document.getElementById('msg');

function api(route, body) {
  return fetch(route + query, { method: 'POST', body: JSON.stringify(body || {}) })
    .then(function (r) { return r.json(); })
    .then(function (r) { msg.textContent = r.ok ? (r.path || r.file || '') : (r.error || (r.cancelled ? 'Cancelled' : 'No review rows found')); return r; });
}

document.getElementById('file').addEventListener('change', function () {
  var file = this.files[0];
  if (!file) return;
  var reader = new FileReader();
  reader.onload = function () {
    api('GetString38', { GetString43: file.name, GetString44: reader.result.split(',')[1] }).then(function (r) {
      if (!r.ok) return;
      document.getElementById('report').src = 'GetString39' + query + '&n=' + Date.now();
      ['save', 'open', 'reveal'].forEach(function (id) { document.getElementById(id).disabled = false; });
    });
  };
  reader.readAsDataURL(file);
});

fetch('GetString37' + query).then(function (r) { return r.json(); }).then(function (s) { msg.textContent = s.reportsDir; });

document.getElementById('save').onclick = function () { api('GetString40'); };
document.getElementById('open').onclick = function () { api('GetString41'); };
document.getElementById('reveal').onclick = function () { api('GetString42'); };
