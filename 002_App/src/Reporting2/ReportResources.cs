/*
 * Holds the pieces a report page is built from: a dark stylesheet with a print variant, a browser
 * script, JSON settings and HTML encoding helpers. The script expects the page to carry a JSON
 * block with id group-data and elements with ids main, q, quiet, lb, lb-img and lb-cap, and it
 * draws everything into main as soon as it loads. All viewer state sits in one object. Each click
 * or search updates that object and triggers a full redraw, which also writes the tab, the
 * collapsed cards and the quiet-workset choice to local storage. Flag edits reach the server only
 * when the page defines an app token, while CSV export is built entirely in the browser.
 */
using System.Globalization;
using System.Text.Json;

namespace Reporting2;

/// <summary>
/// One stylesheet and one script drive both the in-app window and the file anyone may be
/// sent afterwards. The two differ only by a data attribute on the document and by whether
/// the Revit-only actions are emitted at all, so nothing can drift between them.
/// </summary>
public static partial class ReportResources
{
	#region --- Pages ---

	// Data goes through JSON embedded in the page rather than being woven into the markup,
	// because it runs to tens of thousands of instances and the viewer searches and
	// regroups it on every keystroke.
	private static readonly JsonSerializerOptions jsonOptions =
		new JsonSerializerOptions { WriteIndented = false };

	/// <summary>
	/// Text bound for the markup goes through the reporting formatter's HTML encoder, so model
	/// names containing characters such as &lt; or &amp; are escaped by one shared routine. The int
	/// overload beside it lets callers pass counts under the same name.
	/// </summary>
	private static string encode(string s)
	{
		// Null or empty input gets whatever the formatter does with it, because this wrapper adds
		// no check of its own.
		return Reporting.ValueFormatter.EncodeHtml(s);
	}

	/// <summary>
	/// Numbers need no escaping, only a fixed format. Sharing the name with the string overload
	/// keeps call sites the same for text and counts.
	/// </summary>
	private static string encode(int s) {
		// The invariant culture keeps digits and any separators identical on every machine, so a
		// report produced under one regional setting reads the same when opened under another. The
		// format pattern itself comes from the resource decoder.
		return s.ToString(Resources.StringDecoder.GetString64(), CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// One CSS class per row, not per grouping. The group travels as data on the row and is
	/// bucketed by the script, which can rebucket without a round trip to the server.
	/// </summary>
	#region --- CSS Classes
	private const string shared =
@":root{--bg:#080c14;--surface:#0e1420;--surface2:#141b2d;--surface3:#1a2338;--border:#1e2d4a;--border2:#2a3f66;
--accent:#00d4aa;--accent2:#0ea5e9;--danger:#ff4d6d;--warn:#f97316;--pass:#22c55e;
--accent-soft:rgba(0,212,170,.12);--accent-line:rgba(0,212,170,.38);
--text:#e2eaf4;--muted:#7c90ad;--muted2:#53668a;--tile:#e9edf2;--gl:rgba(0,212,170,0.04);
--fh:""Rajdhani"",""Segoe UI"",sans-serif;--fm:""JetBrains Mono"",""Consolas"",""Courier New"",monospace;color-scheme:dark}
*{box-sizing:border-box;margin:0;padding:0}
html,body{background:var(--bg);color:var(--text)}
body{font-family:var(--fh);font-size:14px;line-height:1.45;
background-image:linear-gradient(var(--gl) 1px,transparent 1px),linear-gradient(90deg,var(--gl) 1px,transparent 1px);background-size:40px 40px}
button,input{font:inherit;color:var(--text)}
.wm{position:fixed;inset:0;z-index:0;pointer-events:none;background-repeat:no-repeat;background-position:center 58%;background-size:min(62vw,620px);opacity:.05}
.page{position:relative;z-index:1}

header{position:sticky;top:0;z-index:60;background:rgba(8,12,20,0.94);backdrop-filter:blur(12px);
border-bottom:1px solid var(--border);padding:0 20px;min-height:64px;display:flex;align-items:center;gap:16px;flex-wrap:wrap}
.logo{display:flex;align-items:center;gap:12px;min-width:0}
.logo img{width:34px;height:34px;flex:none}
.logo-text{font-size:19px;font-weight:700;letter-spacing:3px;color:var(--accent);white-space:nowrap}
.logo-sub{font-size:10px;color:var(--muted2);letter-spacing:2px;white-space:nowrap}
.badge-type{padding:4px 12px;border-radius:3px;font-size:11px;font-weight:700;letter-spacing:1.5px;
background:var(--accent-soft);border:1px solid var(--accent-line);color:var(--accent);text-transform:uppercase;
max-width:420px;overflow:hidden;text-overflow:ellipsis;white-space:nowrap}
.header-date{font-family:var(--fm);font-size:11px;color:var(--muted2);white-space:nowrap}
.actions{margin-left:auto;display:flex;align-items:center;gap:8px;flex-wrap:wrap}
.btn{border:1px solid var(--border2);background:var(--surface);border-radius:6px;padding:6px 13px;font-size:12px;
font-weight:600;letter-spacing:.06em;text-transform:uppercase;cursor:pointer;white-space:nowrap}
.btn:hover{border-color:var(--accent-line);color:var(--accent)}
.btn.primary{background:var(--accent-soft);border-color:var(--accent-line);color:var(--accent)}
.search{border:1px solid var(--border2);background:var(--bg);border-radius:6px;padding:6px 11px;font-size:13px;outline:none;min-width:230px}
.search:focus{border-color:var(--accent-line)}

.wrap{max-width:1500px;margin:0 auto;padding:24px 26px 60px}
.kpis{display:flex;gap:10px;flex-wrap:wrap;margin-bottom:20px}
.kpi{background:var(--surface);border:1px solid var(--border);border-radius:9px;padding:12px 16px;min-width:130px;flex:1}
.kpi .v{font-family:var(--fm);font-size:23px;font-weight:600;line-height:1}
.kpi .l{font-size:10px;color:var(--muted);letter-spacing:1.5px;text-transform:uppercase;margin-top:6px}
.kpi.bad .v{color:var(--danger)}
.kpi.warn .v{color:var(--warn)}
.note{border-radius:9px;padding:13px 17px;font-size:13px;line-height:1.6;margin-bottom:18px;
background:var(--surface);border:1px solid var(--border);border-left:3px solid var(--accent2);color:var(--muted)}
.note b{color:var(--text)}
.note.bad{border-left-color:var(--danger);color:var(--text)}
.note.warn{border-left-color:var(--warn)}

.tabs{display:flex;gap:4px;border-bottom:1px solid var(--border);margin-bottom:18px;flex-wrap:wrap}
.tab{border:0;background:none;padding:10px 14px 11px;margin-bottom:-1px;border-bottom:2px solid transparent;
font-size:13px;font-weight:700;letter-spacing:.1em;text-transform:uppercase;color:var(--muted);cursor:pointer}
.tab:hover{color:var(--text)}
.tab.on{color:var(--accent);border-bottom-color:var(--accent)}
.tab .n{margin-left:8px;font-family:var(--fm);font-size:11px;font-weight:600;letter-spacing:0;color:var(--muted2);text-transform:none}
.tab.alert.on{color:var(--danger);border-bottom-color:var(--danger)}
.tab.alert .n{color:var(--danger)}

.card{background:var(--surface);border:1px solid var(--border);border-radius:10px;margin-bottom:14px;overflow:hidden}
.card-h{display:flex;align-items:center;gap:11px;padding:13px 16px;cursor:pointer;user-select:none}
.card-h:hover{background:var(--surface2)}
.card-h .caret{color:var(--muted2);font-size:9px;transition:transform .15s;width:10px}
.card.closed .caret{transform:rotate(-90deg)}
.card.closed .card-b{display:none}
.card-h h3{margin:0;font-size:13px;font-weight:700;letter-spacing:.1em;text-transform:uppercase}
.card-h .meta{color:var(--muted);font-size:12px;font-family:var(--fm)}
.card-h .tag{margin-left:auto;font-size:10px;font-weight:700;letter-spacing:.1em;text-transform:uppercase;
color:var(--muted2);background:var(--surface3);border:1px solid var(--border);border-radius:4px;padding:1px 7px}
.card-h .tag.flag{color:var(--danger);border-color:rgba(255,77,109,.4);background:rgba(255,77,109,.1)}
.card-b{border-top:1px solid var(--border);padding:14px 16px}

.grid{display:grid;grid-template-columns:repeat(auto-fill,minmax(176px,1fr));gap:12px}
.fam{background:var(--surface2);border:1px solid var(--border);border-radius:9px;overflow:hidden;
display:flex;flex-direction:column}
.fam.flagged{border-color:var(--danger);box-shadow:0 0 0 1px rgba(255,77,109,.25)}
.fam.split{border-color:var(--warn)}
/* The snapshots are cut-outs with no background of their own, so the tile behind them is what
   you see. It is light on purpose: a dark grey cabinet on a dark tile is invisible. */
.fam .pic{display:block;width:100%;aspect-ratio:4/3;object-fit:contain;background:var(--tile);padding:4px;cursor:zoom-in}
.fam .pic.none{display:grid;place-items:center;color:#93a1b5;font-size:10px;letter-spacing:.1em;
text-transform:uppercase;cursor:default;background:var(--surface3)}
.fam .body{padding:9px 11px 11px;display:flex;flex-direction:column;gap:3px;flex:1}
.fam .f{font-size:10px;letter-spacing:.1em;text-transform:uppercase;color:var(--muted2);
overflow:hidden;text-overflow:ellipsis;white-space:nowrap}
.fam .t{font-size:13px;font-weight:600;line-height:1.3;word-break:break-word}
.fam .row{display:flex;align-items:center;gap:8px;margin-top:auto;padding-top:7px}
.fam .n{font-family:var(--fm);font-size:12px;color:var(--accent)}
.fam .chip{font-size:9.5px;font-weight:700;letter-spacing:.08em;text-transform:uppercase;border-radius:3px;padding:1px 6px}
.fam .chip.flag{color:#fff;background:var(--danger)}
.fam .chip.split{color:#0b0600;background:var(--warn)}
.fam .who{font-size:10.5px;color:var(--muted2);font-family:var(--fm)}
.fam .act{display:none}
body.app .fam .act{display:block;border-top:1px solid var(--border);margin-top:7px;padding-top:7px}
body.app .fam .act button{width:100%;border:1px solid var(--border2);background:var(--surface3);
border-radius:5px;padding:4px 8px;font-size:10px;font-weight:700;letter-spacing:.08em;
text-transform:uppercase;color:var(--muted);cursor:pointer}
body.app .fam .act button:hover{border-color:var(--danger);color:var(--danger)}
body.app .fam.flagged .act button{border-color:var(--danger);color:var(--danger)}
body.app .fam.flagged .act button:hover{border-color:var(--pass);color:var(--pass)}
.noapp{display:inline-block}
body.app .noapp{display:none}

table.t{width:100%;border-collapse:collapse}
table.t th{background:var(--surface2);color:var(--muted);font-size:10px;font-weight:700;letter-spacing:.12em;
text-transform:uppercase;text-align:left;padding:8px 12px;border-bottom:1px solid var(--border);white-space:nowrap}
table.t td{padding:8px 12px;border-bottom:1px solid rgba(255,255,255,0.04);vertical-align:top;font-size:13px}
table.t tr:last-child td{border-bottom:0}
table.t td.mono{font-family:var(--fm);font-size:12px}
.pill{display:inline-block;font-size:11px;border:1px solid var(--border2);border-radius:999px;
padding:1px 9px;margin:1px 3px 1px 0;background:var(--surface2)}
.pill.hot{border-color:var(--warn);color:var(--warn)}
.empty{padding:44px 20px;text-align:center;color:var(--muted2);background:var(--surface);
border:1px dashed var(--border2);border-radius:10px;font-size:13px}
footer{border-top:1px solid var(--border);padding:18px 26px;text-align:center;font-size:10px;
letter-spacing:2px;color:var(--muted2);text-transform:uppercase}

.lb{position:fixed;inset:0;z-index:100;background:rgba(4,8,14,.85);display:none;place-items:center;padding:20px}
.lb.on{display:grid}
.lb figure{margin:0;background:var(--tile);border:1px solid var(--border2);border-radius:12px;padding:12px;width:min(640px,100%)}
.lb img{display:block;width:100%;border-radius:8px}
.lb figcaption{padding:10px 4px 2px;font-size:13px;font-weight:600;color:#17202c}

@media print{
  :root{--bg:#fff;--surface:#fff;--surface2:#f5f6f8;--surface3:#eceef2;--border:#dcdfe5;--border2:#c3c8d2;
  --accent:#0b7a66;--text:#111820;--muted:#4a5568;--muted2:#6b7788}
  body{background:#fff;background-image:none}
  .wm,.actions,.lb,footer,.tabs{display:none}
  header{position:static}
  .card{break-inside:avoid}
}";
	#endregion CSS Classes

	#region --- Scripts ---
	/// <summary>
	/// Flags are keyed by kind, group and family label joined with |, so a family flagged in one
	/// workset stays unflagged in its other worksets and in categories. Every state change goes
	/// through S and then render, which saves state and rebuilds main wholesale. Search waits 200
	/// ms after the last keystroke and keeps a family only if every space-separated word appears,
	/// lowercased, in its label, family, worksets or categories. flag refills FLAGS and flagged in
	/// place because both are const bindings the other functions read. The CSV starts with a
	/// byte-order mark and quotes fields holding quotes, commas, semicolons or newlines.
	/// </summary>
	private const string script =
@"const D = JSON.parse(document.getElementById('group-data').textContent);
const SHOTS = D.shots || {}, FLAGS = D.flags || {};
const FAM = {};
(D.families || []).forEach(f => FAM[f.label] = f);

const SEC = {
  worksets: { title: 'Worksets', buckets: D.worksets || [] },
  categories: { title: 'Categories', buckets: D.categories || [] },
  issues: { title: 'Needs a look', buckets: [] },
};

const S = { tab: 'worksets', q: '', closed: {}, hideQuiet: true };
try {
  const saved = JSON.parse(localStorage.getItem('vortex-groups-v1') || '{}');
  for (const k of ['tab', 'closed', 'hideQuiet']) if (saved[k] !== undefined) S[k] = saved[k];
} catch (e) {}
function save() {
  try { localStorage.setItem('vortex-groups-v1',
    JSON.stringify({ tab: S.tab, closed: S.closed, hideQuiet: S.hideQuiet })); } catch (e) {}
}

const esc = t => String(t == null ? '' : t).replace(/[&<>""']/g, c =>
  ({'&':'&amp;','<':'&lt;','>':'&gt;','""':'&quot;',""'"":'&#39;'}[c]));
const n = x => (x || 0).toLocaleString();
const key = (kind, group, label) => kind + '|' + group + '|' + label;

// A family in more than one workset, or more than one category, is the thing worth finding.
const splitW = (D.families || []).filter(f => (f.worksets || []).length > 1);
const splitC = (D.families || []).filter(f => (f.categories || []).length > 1);
const flagged = Object.values(FLAGS);

function matches(label) {
  if (!S.q) return true;
  const f = FAM[label] || {};
  const hay = (label + ' ' + (f.family || '') + ' ' + (f.worksets || []).join(' ')
            + ' ' + (f.categories || []).join(' ')).toLowerCase();
  return S.q.toLowerCase().split(/\s+/).filter(Boolean).every(w => hay.includes(w));
}

function picture(label) {
  const src = SHOTS[label];
  return src
    ? `<img class=""pic"" loading=""lazy"" src=""${esc(src)}"" data-lbl=""${esc(label)}"" alt="""">`
    : '<span class=""pic none"">no picture</span>';
}

function famCard(kind, group, label, count) {
  const f = FAM[label] || { worksets: [], categories: [] };
  const flag = FLAGS[key(kind, group, label)];
  const isSplit = kind === 'worksets' ? (f.worksets || []).length > 1
                                      : (f.categories || []).length > 1;
  const other = (kind === 'worksets' ? f.worksets : f.categories) || [];
  return `<div class=""fam${flag ? ' flagged' : ''}${!flag && isSplit ? ' split' : ''}"">
    ${picture(label)}
    <div class=""body"">
      ${f.family ? `<div class=""f"" title=""${esc(f.family)}"">${esc(f.family)}</div>` : ''}
      <div class=""t"">${esc(label)}</div>
      <div class=""row"">
        <span class=""n"">${n(count)}</span>
        ${flag ? `<span class=""chip flag"">${esc(flag.reason || 'FLAGGED')}</span>` : ''}
        ${!flag && isSplit ? `<span class=""chip split"">in ${other.length}</span>` : ''}
      </div>
      ${flag && flag.by ? `<div class=""who"">${esc(flag.by)}${flag.at ? ' · ' + esc(String(flag.at).slice(0, 10)) : ''}</div>` : ''}
      ${isSplit ? `<div class=""who"" title=""${esc(other.join(', '))}"">also in ${esc(other.filter(x => x !== group).slice(0, 2).join(', '))}${other.length > 3 ? '…' : ''}</div>` : ''}
      <div class=""act""><button data-act=""flag"" data-kind=""${esc(kind)}"" data-group=""${esc(group)}""
        data-label=""${esc(label)}"">${flag ? 'Unflag' : (kind === 'worksets' ? 'Wrong workset' : 'Wrong category')}</button></div>
    </div></div>`;
}

function bucketCard(kind, b) {
  const items = b.items.filter(i => matches(i.label));
  if (!items.length) return '';
  const flags = items.filter(i => FLAGS[key(kind, b.name, i.label)]).length;
  const closed = S.closed[kind + '|' + b.name];
  return `<section class=""card${closed ? ' closed' : ''}"" data-card=""${esc(kind + '|' + b.name)}"">
    <div class=""card-h"" data-act=""card""><span class=""caret"">▼</span>
      <h3>${esc(b.name)}</h3>
      <span class=""meta"">${n(b.n)} instance${b.n === 1 ? '' : 's'} · ${n(items.length)} famil${items.length === 1 ? 'y' : 'ies'}</span>
      ${flags ? `<span class=""tag flag"">${flags} flagged</span>`
              : (b.hidden ? '<span class=""tag"">Revit&rsquo;s own</span>'
              : (b.link ? '<span class=""tag"">linked model</span>' : ''))}
    </div>
    <div class=""card-b""><div class=""grid"">${items.map(i => famCard(kind, b.name, i.label, i.n)).join('')}</div></div>
  </section>`;
}

function issuesHtml() {
  let h = '';
  const rows = (list, what) => list.filter(f => matches(f.label)).map(f => `<tr>
      <td>${f.family ? `<div class=""f"" style=""font-size:10px;color:var(--muted2);letter-spacing:.1em;text-transform:uppercase"">${esc(f.family)}</div>` : ''}
          <b>${esc(f.label)}</b></td>
      <td class=""mono"">${n(f.n)}</td>
      <td>${(what === 'worksets' ? f.worksets : f.categories).map(x => `<span class=""pill hot"">${esc(x)}</span>`).join('')}</td>
    </tr>`).join('');

  if (splitW.length) h += `<section class=""card""><div class=""card-h"" style=""cursor:default"">
      <h3>In more than one workset</h3><span class=""meta"">${n(splitW.length)} famil${splitW.length === 1 ? 'y' : 'ies'}</span></div>
    <div class=""card-b"" style=""padding:0""><table class=""t""><thead><tr><th>Family</th><th>Instances</th><th>Worksets</th></tr></thead>
    <tbody>${rows(splitW, 'worksets')}</tbody></table></div></section>`;

  if (splitC.length) h += `<section class=""card""><div class=""card-h"" style=""cursor:default"">
      <h3>In more than one category</h3><span class=""meta"">${n(splitC.length)} famil${splitC.length === 1 ? 'y' : 'ies'}</span></div>
    <div class=""card-b"" style=""padding:0""><table class=""t""><thead><tr><th>Family</th><th>Instances</th><th>Categories</th></tr></thead>
    <tbody>${rows(splitC, 'categories')}</tbody></table></div></section>`;

  if (flagged.length) h += `<section class=""card""><div class=""card-h"" style=""cursor:default"">
      <h3>Flagged by the team</h3><span class=""meta"">${n(flagged.length)}</span></div>
    <div class=""card-b"" style=""padding:0""><table class=""t""><thead><tr><th>Family</th><th>Where</th><th>Reason</th><th>By</th></tr></thead>
    <tbody>${flagged.filter(f => matches(f.label)).map(f => `<tr>
        <td><b>${esc(f.label)}</b></td>
        <td class=""mono"">${esc(f.group)}</td>
        <td><span class=""chip flag"" style=""background:var(--danger);color:#fff;padding:1px 6px;border-radius:3px;font-size:10px"">${esc(f.reason || 'FLAGGED')}</span>
            ${f.note ? '<div style=""margin-top:4px;color:var(--muted)"">' + esc(f.note) + '</div>' : ''}</td>
        <td class=""mono"">${esc(f.by || '')}${f.at ? '<br><span style=""color:var(--muted2)"">' + esc(String(f.at).slice(0, 10)) + '</span>' : ''}</td>
      </tr>`).join('')}</tbody></table></div></section>`;

  return h || '<div class=""empty"">Nothing to look at: no family sits in two groups, and nothing has been flagged.</div>';
}

function render() {
  save();
  const issues = splitW.length + splitC.length + flagged.length;
  let h = '<nav class=""tabs"">' + ['worksets', 'categories', 'issues'].map(t => {
    const count = t === 'issues' ? issues : SEC[t].buckets.length;
    return `<button class=""tab${S.tab === t ? ' on' : ''}${t === 'issues' && issues ? ' alert' : ''}"" data-act=""tab"" data-tab=""${t}"">${SEC[t].title}<span class=""n"">${n(count)}</span></button>`;
  }).join('') + '</nav>';

  if (S.tab === 'issues') h += issuesHtml();
  else {
    let buckets = SEC[S.tab].buckets;
    if (S.hideQuiet && S.tab === 'worksets') buckets = buckets.filter(b => !b.hidden && !b.link);
    const cards = buckets.map(b => bucketCard(S.tab, b)).join('');
    h += cards || '<div class=""empty"">Nothing matches that search.</div>';
  }
  document.getElementById('main').innerHTML = h;
  const t = document.getElementById('quiet');
  if (t) t.textContent = S.hideQuiet ? 'Show Revit’s own worksets' : 'Hide Revit’s own worksets';
}

document.addEventListener('click', e => {
  const img = e.target.closest('img.pic');
  if (img) {
    document.getElementById('lb-img').src = img.src;
    document.getElementById('lb-cap').textContent = img.dataset.lbl;
    document.getElementById('lb').classList.add('on');
    return;
  }
  if (e.target.closest('#lb')) { document.getElementById('lb').classList.remove('on'); return; }
  const b = e.target.closest('[data-act]');
  if (!b) return;
  switch (b.dataset.act) {
    case 'tab': S.tab = b.dataset.tab; window.scrollTo(0, 0); break;
    case 'card': {
      const k = b.closest('.card').dataset.card;
      if (S.closed[k]) delete S.closed[k]; else S.closed[k] = 1;
      break;
    }
    case 'quiet': S.hideQuiet = !S.hideQuiet; break;
    case 'expand': S.closed = {}; break;
    case 'collapse':
      ['worksets', 'categories'].forEach(kind =>
        SEC[kind].buckets.forEach(x => S.closed[kind + '|' + x.name] = 1));
      break;
    case 'flag': flag(b); return;
    case 'csv': exportCsv(); return;
    case 'print': S.closed = {}; render(); setTimeout(() => window.print(), 50); return;
    default: return;
  }
  render();
});
document.addEventListener('keydown', e => {
  if (e.key === 'Escape') document.getElementById('lb').classList.remove('on');
});
let qt;
document.addEventListener('input', e => {
  if (e.target.id !== 'q') return;
  clearTimeout(qt);
  qt = setTimeout(() => { S.q = e.target.value.trim(); render(); }, 200);
});

// Only ever reachable inside the app: a saved report has no token and no server to talk to,
// so the buttons are not drawn at all rather than drawn and dead.
async function flag(btn) {
  if (!window.APP_TOKEN) return;
  const { kind, group, label } = btn.dataset;
  const on = !!FLAGS[key(kind, group, label)];
  btn.disabled = true;
  try {
    const res = await fetch('/api/flag', {
      method: 'POST',
      headers: { 'X-Vortex-Token': APP_TOKEN, 'Content-Type': 'application/json' },
      body: JSON.stringify({ kind, group, label, on: !on }),
    });
    const r = await res.json();
    if (r && r.flags) {
      // The whole set comes back, so somebody else's flag made in the meantime appears too.
      for (const k of Object.keys(FLAGS)) delete FLAGS[k];
      Object.assign(FLAGS, r.flags);
      flagged.length = 0;
      Object.values(FLAGS).forEach(f => flagged.push(f));
      render();
    }
  } catch (e) { btn.textContent = 'could not save'; }
  btn.disabled = false;
}

function exportCsv() {
  const lines = [['Kind', 'Group', 'Family', 'Type', 'Instances', 'Flag', 'Flagged by',
                  'Also in']];
  for (const kind of ['worksets', 'categories'])
    for (const b of SEC[kind].buckets)
      for (const i of b.items) {
        const f = FAM[i.label] || {};
        const fl = FLAGS[key(kind, b.name, i.label)];
        const other = ((kind === 'worksets' ? f.worksets : f.categories) || []).filter(x => x !== b.name);
        lines.push([SEC[kind].title, b.name, f.family || '', i.label, i.n,
                    fl ? (fl.reason || 'FLAGGED') : '', fl ? (fl.by || '') : '', other.join(' | ')]);
      }
  const csv = '\uFEFF' + lines.map(l => l.map(x => {
    const s = String(x == null ? '' : x);
    return /["",\n;]/.test(s) ? '""' + s.replace(/""/g, '""""') + '""' : s;
  }).join(',')).join('\r\n');
  const a = document.createElement('a');
  a.href = URL.createObjectURL(new Blob([csv], { type: 'text/csv;charset=utf-8' }));
  a.download = (D.model || 'model') + '_groups.csv';
  document.body.appendChild(a); a.click(); a.remove();
}

render();";
	#endregion Scripts
	#endregion Pages
}
