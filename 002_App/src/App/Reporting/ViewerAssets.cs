/*
 * Supplies the styling and behaviour of a browser report on quantity take-off rows, plus a helper
 * that reduces a model name to a restricted set of characters. The stylesheet and the script are
 * compile-time constants. The script expects a page element with id qto-data that holds JSON with
 * a models array and optional levels, shots and file_stem entries, and it builds every visible
 * part of the report from that data. Browser-side state lives in one object: the sidebar and main
 * renderers read it, and document-level event handlers change it before re-rendering. SanitizeName
 * does not depend on either asset and needs no setup.
 */
namespace App.Reporting;

using System.Text;
using global::Reporting;
using global::Resources;

/// <summary>
/// The quantity take-off, delivered as a web report.
///
/// One file holds everything - styles, script, data - so it travels intact. The script reads
/// its data from the page's embedded JSON block and renders filters, grouped tables, unit
/// switching, a picture viewer and a CSV export in the browser.
/// </summary>
public static class ViewerAssets
{
    /// <summary>
    /// This is a raw string literal, so quotes, backslashes and braces reach the page as written,
    /// and the common leading indentation is removed. Colours and fonts come from custom properties
    /// on :root. The print block swaps those same properties for a light palette, so every rule
    /// written with var() follows both themes without being duplicated. The sticky header's 64px
    /// minimum height is assumed by the top offset of .side and by its calc(100vh - 64px) height,
    /// so change them together. The script toggles state classes such as on, closed, hide, zero,
    /// drag and over, and .app .noapp hides elements once the script adds the app class to the root
    /// element.
    /// </summary>
    private const string Css = """
        :root{--bg:#080c14;--surface:#0e1420;--surface2:#141b2d;--surface3:#1a2338;--border:#1e2d4a;--border2:#2a3f66;
        --accent:#00d4aa;--accent2:#0ea5e9;--danger:#ff4d6d;--accent-soft:rgba(0,212,170,.12);--accent-line:rgba(0,212,170,.38);
        --text:#e2eaf4;--muted:#7c90ad;--muted2:#53668a;--thumb:#e9edf2;--gl:rgba(0,212,170,0.04);
        --fh:"Rajdhani","Segoe UI",sans-serif;--fm:"JetBrains Mono","Consolas","Courier New",monospace;color-scheme:dark}
        *{box-sizing:border-box;margin:0;padding:0}
        html,body{background:var(--bg);color:var(--text)}
        body{font-family:var(--fh);font-size:14px;line-height:1.45;
        background-image:linear-gradient(var(--gl) 1px,transparent 1px),linear-gradient(90deg,var(--gl) 1px,transparent 1px);background-size:40px 40px}
        button{font:inherit;color:inherit}
        input,select{font:inherit;color:var(--text)}
        .wm{position:fixed;inset:0;z-index:0;pointer-events:none;background-repeat:no-repeat;background-position:center 58%;background-size:min(62vw,620px);opacity:.05}
        .page{position:relative;z-index:1}
        .num,.mono,.v,.c,.meta{font-variant-numeric:tabular-nums}

        /* ---- header ---- */
        header{position:sticky;top:0;z-index:60;background:rgba(8,12,20,0.94);backdrop-filter:blur(12px);
        border-bottom:1px solid var(--border);padding:0 20px;min-height:64px;display:flex;align-items:center;gap:16px;flex-wrap:wrap}
        .logo{display:flex;align-items:center;gap:12px;min-width:0}
        .logo img{width:34px;height:34px;flex:none}
        .logo-text{font-size:19px;font-weight:700;letter-spacing:3px;color:var(--accent);white-space:nowrap}
        .logo-sub{font-size:10px;color:var(--muted2);letter-spacing:2px;white-space:nowrap}
        .badge-type{padding:4px 12px;border-radius:3px;font-size:11px;font-weight:700;letter-spacing:1.5px;
        background:var(--accent-soft);border:1px solid var(--accent-line);color:var(--accent);text-transform:uppercase;
        max-width:420px;overflow:hidden;text-overflow:ellipsis;white-space:nowrap}
        .header-date{font-family:var(--fm);font-size:11px;color:var(--muted2);overflow:hidden;text-overflow:ellipsis;white-space:nowrap}
        .actions{margin-left:auto;display:flex;align-items:center;gap:8px;flex-wrap:wrap}
        .seg{display:inline-flex;padding:2px;background:var(--surface2);border:1px solid var(--border);border-radius:6px}
        .seg button{border:0;background:transparent;padding:4px 11px;border-radius:4px;font-size:12px;font-weight:600;
        letter-spacing:.06em;text-transform:uppercase;color:var(--muted);cursor:pointer}
        .seg button.on{background:var(--accent-soft);color:var(--accent)}
        .btn{border:1px solid var(--border2);background:var(--surface);border-radius:6px;padding:6px 13px;font-size:12px;
        font-weight:600;letter-spacing:.06em;text-transform:uppercase;cursor:pointer;white-space:nowrap;color:var(--text)}
        .btn:hover{border-color:var(--accent-line);color:var(--accent)}
        .btn.primary{background:var(--accent-soft);border-color:var(--accent-line);color:var(--accent)}
        .btn.primary:hover{background:rgba(0,212,170,.2)}
        .link{border:0;background:none;padding:0;color:var(--accent);font-size:12px;font-weight:600;cursor:pointer}
        .link:hover{text-decoration:underline}
        .muted{color:var(--muted2)}

        /* ---- layout ---- */
        .shell{display:grid;grid-template-columns:286px minmax(0,1fr);align-items:start}
        .side{position:sticky;top:64px;height:calc(100vh - 64px);overflow:auto;background:var(--surface);
        border-right:1px solid var(--border);padding:16px 14px 48px}
        main{padding:22px 26px 60px;min-width:0}
        footer{border-top:1px solid var(--border);padding:18px 26px;text-align:center;font-size:10px;
        letter-spacing:2px;color:var(--muted2);text-transform:uppercase}

        /* ---- filters ---- */
        .fhead{display:flex;align-items:center;justify-content:space-between;margin-bottom:10px}
        .fhead b{font-size:11px;font-weight:700;letter-spacing:.18em;text-transform:uppercase;color:var(--muted)}
        .search,.fs{width:100%;border:1px solid var(--border2);background:var(--bg);border-radius:6px;padding:7px 10px;font-size:13px;outline:none}
        .search:focus,.fs:focus{border-color:var(--accent-line);box-shadow:0 0 0 3px var(--accent-soft)}
        .search{margin-bottom:8px}
        .fb{border-top:1px solid var(--border);padding:3px 0}
        .fb-h{display:flex;align-items:center;gap:8px;width:100%;border:0;background:none;padding:9px 2px;
        font-size:13px;font-weight:600;cursor:pointer;text-align:left;letter-spacing:.03em}
        .fb-h:hover{color:var(--accent)}
        .fb-h .cv{color:var(--muted2);font-size:9px;transition:transform .15s;width:10px}
        .fb-h.closed .cv{transform:rotate(-90deg)}
        .fb-h .badge{margin-left:auto;background:var(--accent);color:#04121a;border-radius:9px;padding:0 7px;font-size:11px;font-weight:700;line-height:17px}
        .fb-h .all{margin-left:auto;font-size:11px;font-weight:400;color:var(--muted2);letter-spacing:.1em;text-transform:uppercase}
        .fb-body{padding:0 0 10px}
        .fb-body .fs{margin-bottom:6px}
        .fb-tools{display:flex;gap:12px;margin:2px 2px 6px}
        .opts{max-height:232px;overflow:auto;margin:0 -4px}
        .opt{display:flex;align-items:center;gap:8px;padding:4px 6px;border-radius:5px;font-size:13px;cursor:pointer}
        .opt:hover{background:var(--surface2)}
        .opt input{accent-color:var(--accent);margin:0;flex:none}
        .opt .ol{overflow:hidden;text-overflow:ellipsis;white-space:nowrap}
        .opt .c{margin-left:auto;color:var(--muted2);font-size:11px;font-family:var(--fm)}
        .opt.zero{opacity:.4}
        .opt.hide{display:none}

        /* ---- tabs / stats / chips ---- */
        .tabs{display:flex;gap:4px;border-bottom:1px solid var(--border);margin-bottom:18px;flex-wrap:wrap}
        .tab{border:0;background:none;padding:10px 14px 11px;margin-bottom:-1px;border-bottom:2px solid transparent;
        font-size:13px;font-weight:700;letter-spacing:.1em;text-transform:uppercase;color:var(--muted);cursor:pointer}
        .tab:hover{color:var(--text)}
        .tab.on{color:var(--accent);border-bottom-color:var(--accent)}
        .tab .n{margin-left:8px;font-family:var(--fm);font-size:11px;font-weight:600;letter-spacing:0;color:var(--muted2);text-transform:none}
        .stats{display:grid;grid-template-columns:repeat(auto-fill,minmax(168px,1fr));gap:10px;margin-bottom:18px}
        .stat{background:var(--surface);border:1px solid var(--border);border-radius:8px;padding:12px 14px}
        .stat .k{font-size:11px;color:var(--muted);letter-spacing:.12em;text-transform:uppercase;white-space:nowrap;overflow:hidden;text-overflow:ellipsis}
        .stat .v{font-family:var(--fm);font-size:22px;font-weight:600;margin-top:6px}
        .stat .v small{font-family:var(--fh);font-size:12px;font-weight:600;color:var(--muted);margin-left:4px}
        .chips{display:flex;flex-wrap:wrap;gap:6px;margin-bottom:14px}
        .fchip{display:inline-flex;align-items:center;gap:6px;border:1px solid var(--border2);background:var(--surface);
        border-radius:999px;padding:3px 4px 3px 11px;font-size:12px}
        .fchip .muted{font-size:10px;letter-spacing:.1em;text-transform:uppercase}
        .fchip b{font-weight:600}
        .fchip button{border:0;width:18px;height:18px;border-radius:50%;background:var(--surface3);color:var(--muted);cursor:pointer;line-height:18px;padding:0;font-size:12px}
        .fchip button:hover{background:var(--danger);color:#fff}

        /* ---- layout editor ---- */
        .layout{background:var(--surface);border:1px solid var(--border);border-radius:10px;padding:12px 14px;
        margin-bottom:18px;display:grid;grid-template-columns:120px 1fr;gap:10px 12px;align-items:center}
        .layout .lab{font-size:10px;font-weight:700;letter-spacing:.14em;text-transform:uppercase;color:var(--muted)}
        .pills{display:flex;flex-wrap:wrap;gap:6px;min-height:28px}
        .pill{display:inline-flex;align-items:center;gap:6px;border:1px dashed var(--border2);background:transparent;
        color:var(--muted2);border-radius:6px;padding:4px 10px;font-size:12.5px;cursor:pointer;user-select:none}
        .pill:hover{border-color:var(--accent-line);color:var(--text)}
        .pill.on{border-style:solid;cursor:grab}
        .pill.g.on{background:var(--accent-soft);border-color:var(--accent-line);color:var(--accent);font-weight:600}
        .pill.c.on{background:var(--surface3);border-color:var(--border2);color:var(--text);font-weight:600}
        .pill .o{display:inline-grid;place-items:center;width:16px;height:16px;border-radius:50%;background:var(--accent);
        color:#04121a;font-family:var(--fm);font-size:10px;font-weight:700}
        .pill.drag{opacity:.35}
        .pill.over{box-shadow:-3px 0 0 var(--accent)}
        .lfoot{grid-column:1/-1;display:flex;flex-wrap:wrap;gap:8px 16px;align-items:center;border-top:1px solid var(--border);
        padding-top:10px;font-size:11px;color:var(--muted2)}
        .lfoot .sp{flex:1}
        .sel{border:1px solid var(--border2);background:var(--bg);border-radius:6px;padding:4px 8px;font-size:12.5px}

        /* ---- cards / tables ---- */
        .card{background:var(--surface);border:1px solid var(--border);border-radius:10px;margin-bottom:14px;overflow:hidden}
        .card-h{display:flex;align-items:center;gap:10px;padding:13px 16px;cursor:pointer;user-select:none}
        .card-h:hover{background:var(--surface2)}
        .card-h .caret{color:var(--muted2);font-size:9px;transition:transform .15s;width:10px}
        .card.closed .caret{transform:rotate(-90deg)}
        .card.closed .card-b{display:none}
        .card-h h3{margin:0;font-size:13px;font-weight:700;letter-spacing:.12em;text-transform:uppercase}
        .card-h .meta{color:var(--muted);font-size:12px;font-family:var(--fm)}
        .card-h .tools{margin-left:auto;display:flex;align-items:center;gap:10px}
        .tag{font-size:10px;font-weight:700;letter-spacing:.1em;text-transform:uppercase;color:var(--accent);
        background:var(--accent-soft);border:1px solid var(--accent-line);border-radius:4px;padding:1px 7px}
        .card-b{border-top:1px solid var(--border);overflow-x:auto}
        .card-b .layout{margin:12px 16px;background:var(--surface2)}
        .subh{display:flex;align-items:baseline;gap:10px;padding:14px 16px 8px;font-size:12px;font-weight:700;
        letter-spacing:.12em;text-transform:uppercase;color:var(--accent)}
        .subh .muted{font-family:var(--fm);font-size:11px;letter-spacing:0;text-transform:none}
        .card-b>.subh:not(:first-child){border-top:1px solid var(--border)}
        table.t{width:100%;border-collapse:collapse}
        table.t th{background:var(--surface2);color:var(--muted);font-size:10px;font-weight:700;letter-spacing:.12em;
        text-transform:uppercase;text-align:left;padding:8px 12px;border-bottom:1px solid var(--border);white-space:nowrap}
        table.t th .u{font-weight:400;color:var(--muted2);text-transform:none;letter-spacing:0}
        table.t td{padding:7px 12px;border-bottom:1px solid rgba(255,255,255,0.04);vertical-align:middle;font-size:13px}
        table.t tr:last-child td{border-bottom:0}
        td.num,th.num{text-align:right;white-space:nowrap}
        td.num,td.mono{font-family:var(--fm);font-size:12.5px}
        tr.r:hover td{background:var(--surface2)}
        tr.g td{cursor:pointer;font-weight:600}
        tr.g.term td{cursor:default}
        tr.g.d0 td{background:var(--surface3)}
        tr.g.d1 td{background:var(--surface2)}
        tr.g:hover td{color:var(--accent)}
        tr.g .cv{display:inline-block;width:16px;color:var(--muted2);font-size:9px;transition:transform .15s}
        tr.g.closed .cv{transform:rotate(-90deg)}
        tr.g .gl{font-size:10px;font-weight:700;letter-spacing:.12em;text-transform:uppercase;color:var(--muted2);margin-right:8px}
        tr.g .gc{margin-left:8px;font-weight:400;font-size:11px;color:var(--muted2);font-family:var(--fm)}
        tr.tot td{font-weight:700;border-top:1px solid var(--border2);background:var(--bg);color:var(--accent)}
        td.img{width:64px;padding-top:5px;padding-bottom:5px}
        .th{display:block;width:48px;height:36px;border-radius:5px;background:var(--thumb);border:1px solid var(--border2);object-fit:contain;cursor:zoom-in;padding:2px}
        .th.none{display:grid;place-items:center;color:var(--muted2);font-size:10px;cursor:default}
        tr.g .th{display:inline-block;vertical-align:middle;width:36px;height:27px;margin:-4px 10px -4px 0}
        .empty{padding:44px 20px;text-align:center;color:var(--muted2);background:var(--surface);
        border:1px dashed var(--border2);border-radius:10px;font-size:13px}

        /* ---- picture viewer ---- */
        .lb{position:fixed;inset:0;z-index:100;background:rgba(4,8,14,.82);display:none;place-items:center;padding:20px}
        .lb.on{display:grid}
        .lb figure{margin:0;background:var(--surface);border:1px solid var(--border2);border-radius:12px;padding:12px;width:min(640px,100%)}
        .lb img{display:block;width:100%;border-radius:8px;background:var(--thumb)}
        .lb figcaption{padding:10px 4px 2px;font-size:13px;font-weight:600;color:var(--accent)}

        .app .noapp{display:none}
        @media (max-width:900px){
          .shell{grid-template-columns:1fr}
          .side{position:static;height:auto;border-right:0;border-bottom:1px solid var(--border)}
          main{padding:16px}
          .actions{margin-left:0;width:100%}
          .layout{grid-template-columns:1fr}
        }
        @media print{
          :root{--bg:#ffffff;--surface:#ffffff;--surface2:#f5f6f8;--surface3:#eceef2;--border:#dcdfe5;--border2:#c3c8d2;
          --accent:#0b7a66;--accent-soft:#eef7f5;--accent-line:#9fcfc5;--text:#111820;--muted:#4a5568;--muted2:#6b7788}
          body{background:#fff;background-image:none}
          .wm,.side,.actions,.layout,.card-h .tools,.chips,.lb,footer{display:none}
          header{position:static}
          .shell{display:block} main{padding:0}
          .card{break-inside:avoid}
          tr.g.d0 td,tr.g.d1 td,tr.tot td{background:var(--surface2)}
        }
        """;

    /// <summary>
    /// The literal has no $ prefix, so the template-literal ${...} placeholders pass to the browser
    /// unchanged. On load the script merges each model's countable, linear and fittings rows into
    /// ROWS and tags each row with its model index m. It restores tab, units and layouts, but never
    /// filters or search, from localStorage, replaces malformed layouts with the defaults, and then
    /// calls renderAll. A group row is open when GOPEN.def differs from whether its id is in
    /// GOPEN.t: after Collapse, def is false, so only ids toggled since then are open. Facet counts
    /// call passes(r, k), which skips that facet's own filter and the search text.
    /// </summary>
    private const string Js = """
        const D = JSON.parse(document.getElementById('qto-data').textContent);
        if (window.QTO_APP) document.documentElement.classList.add('app');
        const MODELS = D.models, MULTI = MODELS.length > 1, LEVEL_ELEV = D.levels || {};
        const SHOTS = D.shots || {}, HAS_SHOTS = Object.keys(SHOTS).length > 0;
        const SECTIONS = ['countable','linear','fittings'];
        const SEC = {
          countable:{title:'Countable', empty:'No countable elements match the filters.'},
          linear:{title:'Linear MEP', empty:'No pipes, ducts, cable trays or conduits match the filters.'},
          fittings:{title:'Fittings & accessories', empty:'No fittings or accessories match the filters.'},
        };
        const FIELDS = {
          kind:'Kind', m:'Model', lvl:'Level', st:'System Type', sn:'System Name',
          fam:'Family', typ:'Type', size:'Size', ov:'Overall Size', cn:'Connectors', ang:'Angle',
        };
        const SECTION_FIELDS = {
          countable:['fam','typ','size','st','sn','lvl','m'],
          linear:['st','sn','fam','typ','size','lvl','m'],
          fittings:['kind','st','sn','fam','typ','ov','cn','ang','lvl','m'],
        };
        const DEFAULT_LAYOUT = {
          countable:{g:['fam'], c:['typ','size','st','sn']},
          linear:{g:['st','sn'], c:['fam','typ','size']},
          fittings:{g:['kind'], c:['st','sn','fam','typ','ov','cn','ang']},
        };
        const PRESETS = {
          countable:[
            ['Family › Type', ['fam'], ['typ','size','st','sn']],
            ['Level › Family › Type', ['lvl','fam'], ['typ','size']],
            ['Family › Type, split by level', ['fam','typ'], ['lvl']],
            ['Flat list of types', [], ['fam','typ','size']],
            ['Totals per level', [], ['lvl']],
            ['Model › Family › Type', ['m','fam'], ['typ','size']],
            ['Category totals only', [], []]],
          linear:[
            ['System › Type › Size', ['st','sn'], ['fam','typ','size']],
            ['System › Size', ['st','sn'], ['size']],
            ['Level › System › Size', ['lvl','st','sn'], ['size']],
            ['Size, split by level', ['size'], ['lvl']],
            ['Flat list of types and sizes', [], ['typ','size']],
            ['Totals per level', [], ['lvl']],
            ['Category totals only', [], []]],
          fittings:[
            ['Kind › System › Type › Size', ['kind'], ['st','sn','fam','typ','ov','cn','ang']],
            ['Kind › Size and angle', ['kind'], ['ov','cn','ang']],
            ['Kind › Level › Size', ['kind','lvl'], ['ov','cn','ang']],
            ['System › Kind › Size', ['st','sn','kind'], ['ov','cn','ang']],
            ['Level › Kind', ['lvl','kind'], ['ov','cn','ang']],
            ['Flat list of families', [], ['fam','typ','ov','cn','ang']],
            ['Category totals only', [], []]],
        };
        const FILTERS = [['m','Model'],['cat','Category'],['lvl','Level'],['st','System Type'],['sn','System Name'],['fam','Family']];
        const KIND_ORDER = ['Elbow','Tee','Cross','Wye','Pants','Transition','Offset','Tap / Takeoff',
          'Union / Coupling','Cap / End','Flange','Adapter','Multi-port','Accessory','Other'];
        const MULTI_CONN_KINDS = new Set(['Tee','Cross','Wye','Pants','Transition','Tap / Takeoff','Multi-port']);
        const CONN_LABELS = {
          'Tee':['C1 · run','C2 · run','C3 · branch'],
          'Cross':['C1 · run','C2 · run','C3 · branch','C4 · branch'],
          'Transition':['C1 · inlet','C2 · outlet'],
          'Wye':['C1 · main','C2 · branch','C3 · branch'],
          'Tap / Takeoff':['C1 · main','C2 · tap'],
        };
        const UNITS = {
          metric:{len:[1,'m'], area:[1,'m²'], vol:[1,'m³']},
          imperial:{len:[3.280839895,'ft'], area:[10.763910417,'ft²'], vol:[35.314666721,'ft³']},
        };
        const clone = o => JSON.parse(JSON.stringify(o));

        // ---------------------------------------------------------------- state
        const STATE_KEY = 'vortex-qto-v1';
        const S = {tab:'countable', units:'metric', q:'',
          f:{m:[],cat:[],lvl:[],st:[],sn:[],fam:[]}, layout:clone(DEFAULT_LAYOUT), catLayout:{}, closedCards:{}};
        try {
          const saved = JSON.parse(localStorage.getItem(STATE_KEY) || '{}');
          for (const k of ['tab','units','layout','catLayout','closedCards']) if (saved[k] !== undefined) S[k] = saved[k];
        } catch(e) {}
        if (!SECTIONS.includes(S.tab)) S.tab = 'countable';
        if (!UNITS[S.units]) S.units = 'metric';
        for (const s of SECTIONS)
          if (!S.layout[s] || !Array.isArray(S.layout[s].g) || !Array.isArray(S.layout[s].c)) S.layout[s] = clone(DEFAULT_LAYOUT[s]);
        function save(){ try { localStorage.setItem(STATE_KEY, JSON.stringify(
          {tab:S.tab, units:S.units, layout:S.layout, catLayout:S.catLayout, closedCards:S.closedCards})); } catch(e) {} }

        const EDIT_OPEN = new Set();                 // categories whose layout editor is open
        const GOPEN = {def:true, t:new Set()};       // group rows: default open + toggled exceptions
        const FB_OPEN = new Set(['cat','lvl'].concat(MULTI ? ['m'] : []));
        const isOpen = id => GOPEN.def !== GOPEN.t.has(id);

        const ROWS = {countable:[], linear:[], fittings:[]};
        MODELS.forEach((m, i) => { for (const s of SECTIONS) (m.qto[s]||[]).forEach(r => ROWS[s].push(Object.assign({m:i}, r))); });
        const ALL = [].concat(ROWS.countable, ROWS.linear, ROWS.fittings);

        // ---------------------------------------------------------------- helpers
        function esc(t){ return String(t==null?'':t).replace(/[&<>"']/g, c=>({'&':'&amp;','<':'&lt;','>':'&gt;','"':'&quot;',"'":'&#39;'}[c])); }
        function fmt(x, d){ return (x||0).toLocaleString(undefined,{minimumFractionDigits:d,maximumFractionDigits:d}); }
        function fmtInt(x){ return Math.round(x||0).toLocaleString(); }
        function U(k){ return UNITS[S.units][k]; }
        function q(k, v){ return v * U(k)[0]; }
        function fmtMeas(k, v){ return k==='n' ? fmtInt(v) : (v ? fmt(q(k, v), 2) : '<span class="muted">—</span>'); }
        function sizeKey(s){ const n=(String(s||'').match(/\d+(?:\.\d+)?/g)||[]).map(Number);
          return n.length ? (n.length>1 && /x/i.test(s) ? n[0]*n[1] : n[0]) : -1; }
        function levelKey(l){ const e = LEVEL_ELEV[l]; return (e===null||e===undefined) ? 1e12 : e; }
        function cmp(a,b){ return a<b?-1:a>b?1:0; }
        function byText(a,b){ return String(a).localeCompare(String(b), undefined, {numeric:true, sensitivity:'base'}); }
        const sum = (rows, k) => rows.reduce((a,r)=>a+(r[k]||0), 0);
        function hasVal(r, f){ return f==='cn' ? (r.cn||[]).length>0 : (r[f]!==undefined && r[f]!==null && r[f]!==''); }
        function val(r, f){
          if (f==='m') return MODELS[r.m] ? MODELS[r.m].name : '';
          if (f==='cn') return (r.cn||[]).join(' / ');
          return r[f]==null ? '' : String(r[f]);
        }
        function fmtVal(r, f){ const v = val(r, f); return v ? esc(v) : (f==='ang' ? '' : '<span class="muted">—</span>'); }
        function keyOf(r, f){ return f==='cn' ? JSON.stringify(r.cn||[]) : String(r[f]==null?'':r[f]); }
        function cmpField(f){
          return (a,b)=>{
            const x = a[f], y = b[f];
            if (f==='size'||f==='ov') return cmp(sizeKey(x), sizeKey(y)) || byText(x||'', y||'');
            if (f==='lvl') return cmp(levelKey(x), levelKey(y)) || byText(x||'', y||'');
            if (f==='m') return cmp(x, y);
            if (f==='ang') return cmp(parseFloat(x)||0, parseFloat(y)||0);
            if (f==='kind'){ const i=KIND_ORDER.indexOf(x), j=KIND_ORDER.indexOf(y); return ((i<0?99:i)-(j<0?99:j)) || byText(x||'', y||''); }
            if (f==='cn') return cmp(sizeKey((x||[])[0]), sizeKey((y||[])[0])) || byText(JSON.stringify(x||[]), JSON.stringify(y||[]));
            return byText(x==null?'':x, y==null?'':y);
          };
        }
        function sortBy(rows, fields){
          const cs = fields.map(cmpField);
          return rows.slice().sort((a,b)=>{ for (const c of cs){ const v = c(a,b); if (v) return v; } return 0; });
        }
        function splitBy(rows, f){
          const m = new Map();
          rows.forEach(r => { const k = keyOf(r, f); if (!m.has(k)) m.set(k, []); m.get(k).push(r); });
          const c = cmpField(f);
          return [...m.entries()].sort((a,b)=>c(a[1][0], b[1][0]));
        }
        function group(rows, dims){
          const out = new Map();
          for (const r of rows){
            const k = dims.map(d => keyOf(r, d)).join('\u0001');
            let g = out.get(k);
            if (!g){ g = {n:0, len:0, area:0, vol:0, lbl:r.lbl, kind:r.kind}; dims.forEach(d => g[d] = r[d]); out.set(k, g); }
            g.n += r.n||0; g.len += r.len||0; g.area += r.area||0; g.vol += r.vol||0;
          }
          return [...out.values()];
        }
        function byCat(rows){
          const m = new Map();
          rows.forEach(r => { if(!m.has(r.cat)) m.set(r.cat, []); m.get(r.cat).push(r); });
          return [...m.entries()].sort((a,b)=>byText(a[0], b[0]));
        }
        function thumb(lbl){
          const src = SHOTS[lbl];
          return src ? `<img class="th" loading="lazy" src="${esc(src)}" data-lbl="${esc(lbl)}" alt="">`
                     : '<span class="th none">—</span>';
        }

        // ---------------------------------------------------------------- fields each category really has
        const AVAIL = {}, SEC_AVAIL = {};
        function avail(sec, cat){
          const k = sec+'|'+cat;
          if (AVAIL[k]) return AVAIL[k];
          const rs = ROWS[sec].filter(r=>r.cat===cat), s = new Set();
          for (const f of SECTION_FIELDS[sec]){
            if (f==='m'){ if (new Set(rs.map(r=>r.m)).size > 1) s.add(f); continue; }
            if (f==='lvl' || rs.some(r=>hasVal(r, f))) s.add(f);
          }
          return AVAIL[k] = s;
        }
        function sectionAvail(sec){
          if (SEC_AVAIL[sec]) return SEC_AVAIL[sec];
          const s = new Set();
          for (const cat of new Set(ROWS[sec].map(r=>r.cat))) avail(sec, cat).forEach(f=>s.add(f));
          return SEC_AVAIL[sec] = s;
        }
        function effLayout(sec, cat){
          const L = S.catLayout[sec+'|'+cat] || S.layout[sec], a = avail(sec, cat);
          const g = L.g.filter(f=>a.has(f));
          return {g, c:L.c.filter(f=>a.has(f) && !g.includes(f))};
        }
        function parseScope(scope){
          if (scope.startsWith('sec:')) return {sec:scope.slice(4)};
          const k = scope.slice(4), i = k.indexOf('|');
          return {sec:k.slice(0,i), cat:k.slice(i+1), key:k};
        }
        function layoutRef(scope){
          const p = parseScope(scope);
          if (!p.cat) return S.layout[p.sec];
          if (!S.catLayout[p.key]) S.catLayout[p.key] = clone(effLayout(p.sec, p.cat));
          return S.catLayout[p.key];
        }
        function togglePill(scope, row, f){
          const L = layoutRef(scope), other = row==='g' ? 'c' : 'g';
          if (L[row].includes(f)) L[row] = L[row].filter(x=>x!==f);
          else { L[row].push(f); L[other] = L[other].filter(x=>x!==f); }
        }
        function movePill(scope, row, f, before){
          const L = layoutRef(scope), arr = L[row].filter(x=>x!==f);
          const i = before ? arr.indexOf(before) : -1;
          arr.splice(i<0 ? arr.length : i, 0, f);
          L[row] = arr;
        }

        // ---------------------------------------------------------------- filters
        function keyVal(r, k){ return k==='m' ? String(r.m) : (r[k]==null ? '' : String(r[k])); }
        function passes(r, except){
          for (const [k] of FILTERS){
            if (k===except) continue;
            const sel = S.f[k];
            if (sel.length && !sel.includes(keyVal(r, k))) return false;
          }
          if (except===undefined && S.q){
            const hay = [r.cat,r.fam,r.typ,r.st,r.sn,r.size,r.kind||'',r.ov||'',r.lvl].join(' ').toLowerCase();
            if (!S.q.toLowerCase().split(/\s+/).filter(Boolean).every(w => hay.includes(w))) return false;
          }
          return true;
        }
        function optLabel(k, v){ return k==='m' ? (MODELS[+v] ? MODELS[+v].name : v) : (v==='' ? '(none)' : v); }
        function facet(k){
          const cnt = new Map(), all = new Set();
          for (const r of ALL){
            const v = keyVal(r, k); all.add(v);
            if (passes(r, k)) cnt.set(v, (cnt.get(v)||0) + (r.n||0));
          }
          let vals = [...all];
          if (k==='lvl') vals.sort((a,b)=>cmp(levelKey(a),levelKey(b)) || byText(a,b));
          else if (k==='m') vals.sort((a,b)=>+a - +b);
          else vals.sort((a,b)=> (a==='') - (b==='') || byText(a,b));
          return vals.map(v=>({v, label:optLabel(k, v), n:cnt.get(v)||0}));
        }
        (function validateFilters(){
          for (const [k] of FILTERS){ const ok = new Set(ALL.map(r=>keyVal(r,k))); S.f[k] = S.f[k].filter(v=>ok.has(v)); }
        })();

        function renderSide(){
          const side = document.getElementById('side');
          const keep = {top:side.scrollTop, opts:{}, find:{}};
          side.querySelectorAll('.opts').forEach(o=>keep.opts[o.dataset.k]=o.scrollTop);
          side.querySelectorAll('input.fs').forEach(i=>keep.find[i.dataset.k]=i.value);
          const any = FILTERS.some(([k])=>S.f[k].length);
          let h = `<div class="fhead"><b>Filters</b>${any?'<button class="link" data-act="clear-all">Clear all</button>':''}</div>
            <input id="q" class="search" type="search" placeholder="Search family, type, size…" value="${esc(S.q)}">`;
          for (const [k, label] of FILTERS){
            if (k==='m' && !MULTI) continue;
            const opts = facet(k);
            if (opts.length < 2 && !S.f[k].length) continue;
            const sel = S.f[k], open = FB_OPEN.has(k);
            h += `<div class="fb"><button class="fb-h${open?'':' closed'}" data-act="fb-toggle" data-k="${k}"><span class="cv">▼</span>${esc(label)}${
              sel.length ? `<span class="badge">${sel.length}</span>` : '<span class="all">All</span>'}</button>`;
            if (open){
              h += '<div class="fb-body">';
              if (opts.length > 8) h += `<input class="fs" data-k="${k}" type="search" placeholder="Find ${esc(label.toLowerCase())}…" value="${esc(keep.find[k]||'')}">`;
              h += `<div class="fb-tools"><button class="link" data-act="fb-all" data-k="${k}">Select shown</button><button class="link" data-act="fb-none" data-k="${k}">Clear</button></div>`;
              h += `<div class="opts" data-k="${k}">` + opts.map(o=>`<label class="opt${o.n?'':' zero'}" data-txt="${esc(o.label.toLowerCase())}"><input type="checkbox" data-fk="${k}" value="${esc(o.v)}"${sel.includes(o.v)?' checked':''}><span class="ol" title="${esc(o.label)}">${esc(o.label)}</span><span class="c">${fmtInt(o.n)}</span></label>`).join('') + '</div></div>';
            }
            h += '</div>';
          }
          side.innerHTML = h;
          side.scrollTop = keep.top;
          side.querySelectorAll('.opts').forEach(o=>{ o.scrollTop = keep.opts[o.dataset.k]||0; });
          side.querySelectorAll('input.fs').forEach(applyFind);
        }
        function applyFind(inp){
          const t = inp.value.trim().toLowerCase();
          document.querySelectorAll(`.opts[data-k="${inp.dataset.k}"] .opt`).forEach(o=>o.classList.toggle('hide', !!t && !o.dataset.txt.includes(t)));
        }

        // ---------------------------------------------------------------- layout editor
        function editorHtml(scope, sec, availSet, L, isCat){
          const fields = SECTION_FIELDS[sec].filter(f=>availSet.has(f));
          const g = L.g.filter(f=>availSet.has(f)), c = L.c.filter(f=>availSet.has(f) && !g.includes(f));
          const row = (r, list) => list.concat(fields.filter(f=>!list.includes(f))).map(f=>{
            const on = list.includes(f), i = list.indexOf(f);
            return `<button class="pill ${r}${on?' on':''}" data-row="${r}" data-f="${f}"${on?' draggable="true"':''} title="${
              on ? 'Click to remove · drag to reorder' : 'Click to add'}">${on && r==='g' ? `<span class="o">${i+1}</span>` : ''}${esc(FIELDS[f])}</button>`;
          }).join('');
          return `<div class="layout" data-scope="${esc(scope)}">
            <span class="lab">Group rows by</span><div class="pills" data-row="g">${row('g', g)}</div>
            <span class="lab">Columns</span><div class="pills" data-row="c">${row('c', c)}</div>
            <div class="lfoot">
              <select class="sel" data-act="preset"><option value="">Quick layouts…</option>${
                PRESETS[sec].map((p,i)=>`<option value="${i}">${esc(p[0])}</option>`).join('')}</select>
              ${isCat ? '<span>Layout for this category only</span><span class="sp"></span><button class="link" data-act="reset-cat">Use section layout</button><button class="link" data-act="close-cat">Done</button>'
                      : '<span>Click a field to add or remove it · drag to reorder</span><span class="sp"></span><button class="link" data-act="expand">Expand groups</button><button class="link" data-act="collapse">Collapse groups</button><button class="link" data-act="reset-layout">Reset</button>'}
            </div></div>`;
        }

        // ---------------------------------------------------------------- tables
        function measuresFor(sec, rs){
          if (sec==='linear') return [{k:'len', label:'Length'}];
          if (sec==='fittings') return [{k:'n', label:'Count'}];
          const m = [{k:'n', label:'Count'}];
          for (const [k, l] of [['len','Length'],['area','Area'],['vol','Volume']]) if (rs.some(r=>r[k]>0)) m.push({k, label:l});
          return m;
        }
        function measSummary(sec, rs){
          if (sec==='linear') return `${fmt(q('len', sum(rs,'len')), 2)} ${U('len')[1]}`;
          const n = sum(rs,'n');
          return `${fmtInt(n)} ${sec==='fittings' ? 'pcs' : (n===1 ? 'instance' : 'instances')}`;
        }
        function showConn(raw){ return raw.some(r => (r.cn||[]).length>1 && (MULTI_CONN_KINDS.has(r.kind) || new Set(r.cn).size>1)); }

        function tableHtml(tkey, cat, raw, G0, C0, meas, kind){
          const keep = f => f==='m' || f==='lvl' || raw.some(r=>hasVal(r, f));
          const G = G0.filter(keep);
          let C = C0.filter(keep);                               // a tee table drops the Angle column
          if (C.includes('cn') && !showConn(raw)) C = C.filter(f=>f!=='cn');
          const leaves = group(raw, G.concat(C));
          const maxC = C.includes('cn') ? Math.max(1, ...leaves.map(r=>(r.cn||[]).length)) : 0;
          const kinds = new Set(raw.map(r=>r.kind));
          const connLabels = CONN_LABELS[kind || (kinds.size===1 ? [...kinds][0] : '')] || [];
          const imgMode = !HAS_SHOTS ? '' : (C.includes('fam') || C.includes('typ')) ? 'col'
                        : (G.includes('fam') || G.includes('typ')) ? 'grp' : '';
          const imgDepth = Math.max(G.indexOf('fam'), G.indexOf('typ'));

          const heads = [];
          if (imgMode==='col') heads.push({h:'', cls:'img'});
          C.forEach(f=>{
            if (f==='cn') for (let i=0;i<maxC;i++) heads.push({h:esc(connLabels[i] || ('C'+(i+1)))});
            else heads.push({h:esc(FIELDS[f]), cls:f==='ang' ? 'num' : ''});
          });
          if (!heads.length) heads.push({h:esc(G.map(f=>FIELDS[f]).join(' › '))});
          const nLead = heads.length;
          meas.forEach(m=>heads.push({h: m.k==='n' ? m.label : `${m.label} <span class="u">${U(m.k)[1]}</span>`, cls:'num'}));

          const measCells = rs => meas.map(m=>`<td class="num">${fmtMeas(m.k, sum(rs, m.k))}</td>`).join('');
          const leafPad = 12 + G.length*18 + (G.length ? 16 : 0);
          const out = [];
          function leafRow(r){
            let cells = '', first = true;
            const pad = () => { if (!first) return ''; first = false; return ` style="padding-left:${leafPad}px"`; };
            if (imgMode==='col') cells += `<td class="img"${pad()}>${thumb(r.lbl)}</td>`;
            C.forEach(f=>{
              if (f==='cn') for (let j=0;j<maxC;j++) cells += `<td class="mono"${pad()}>${esc((r.cn||[])[j]||'')}</td>`;
              else cells += `<td class="${f==='ang'?'num':''}"${pad()}>${fmtVal(r, f)}</td>`;
            });
            return `<tr class="r">${cells}${meas.map(m=>`<td class="num">${fmtMeas(m.k, r[m.k])}</td>`).join('')}</tr>`;
          }
          function walk(rows, depth, path){
            if (depth === G.length){ sortBy(rows, C).forEach(r=>out.push(leafRow(r))); return; }
            const f = G[depth];
            for (const [k, grs] of splitBy(rows, f)){
              const id = tkey + '\u0002' + path + '\u0001' + k;
              const term = depth===G.length-1 && !C.length;
              const open = term || isOpen(id);
              const img = imgMode==='grp' && depth===imgDepth ? thumb(grs[0].lbl) : '';
              out.push(`<tr class="g d${Math.min(depth,2)}${open?'':' closed'}${term?' term':''}"${term?'':` data-gid="${esc(id)}"`}>`+
                `<td colspan="${nLead}" style="padding-left:${12+depth*18}px"><span class="cv">${term?'':'▼'}</span>${img}`+
                `<span class="gl">${esc(FIELDS[f])}</span>${fmtVal(grs[0], f)}${term?'':`<span class="gc">${grs.length} line${grs.length===1?'':'s'}</span>`}</td>${measCells(grs)}</tr>`);
              if (!term && open) walk(grs, depth+1, path + '\u0001' + k);
            }
          }
          if (!G.length && !C.length) out.push(`<tr class="r"><td>All ${esc(cat)}</td>${measCells(leaves)}</tr>`);
          else walk(leaves, 0, '');
          if (G.length || leaves.length > 1) out.push(`<tr class="tot"><td colspan="${nLead}">Total</td>${measCells(leaves)}</tr>`);
          return `<table class="t"><thead><tr>${heads.map(c=>`<th class="${c.cls||''}">${c.h}</th>`).join('')}</tr></thead><tbody>${out.join('')}</tbody></table>`;
        }

        function cardHtml(sec, cat, rs){
          const key = sec+'|'+cat, scope = 'cat:'+key;
          const {g, c} = effLayout(sec, cat), meas = measuresFor(sec, rs);
          let body = '';
          if (EDIT_OPEN.has(scope)) body += editorHtml(scope, sec, avail(sec, cat), S.catLayout[key] || S.layout[sec], true);
          if (sec==='fittings' && g[0]==='kind'){
            // one table per kind: each kind keeps only its own columns (elbow: angle, tee: C1-C3)
            for (const [, ks] of splitBy(rs, 'kind'))
              body += `<div class="subh">${esc(ks[0].kind)}<span class="muted">${fmtInt(sum(ks,'n'))} pcs</span></div>` +
                      tableHtml(key+'#'+ks[0].kind, cat, ks, g.slice(1), c, meas, ks[0].kind);
          } else body += tableHtml(key, cat, rs, g, c, meas, null);
          return `<section class="card${S.closedCards[key]?' closed':''}" data-card="${esc(key)}">
            <div class="card-h" data-act="card"><span class="caret">▼</span><h3>${esc(cat)}</h3><span class="meta">${measSummary(sec, rs)}</span>
            <span class="tools">${S.catLayout[key] ? '<span class="tag">Custom layout</span>' : ''}<button class="link" data-act="edit-cat" data-scope="${esc(scope)}">Layout</button></span></div>
            <div class="card-b">${body}</div></section>`;
        }

        function statsHtml(sec, rs){
          const tile = (k, v, unit) => `<div class="stat"><div class="k" title="${esc(k)}">${esc(k)}</div><div class="v">${v}${unit?`<small>${unit}</small>`:''}</div></div>`;
          const t = [];
          if (sec==='countable'){
            t.push(tile('Instances', fmtInt(sum(rs,'n'))));
            t.push(tile('Categories', fmtInt(new Set(rs.map(r=>r.cat)).size)));
            t.push(tile('Families', fmtInt(new Set(rs.map(r=>r.cat+'|'+r.fam)).size)));
            t.push(tile('Types', fmtInt(new Set(rs.map(r=>r.cat+'|'+r.fam+'|'+r.typ)).size)));
          } else if (sec==='linear'){
            for (const [cat, cs] of byCat(rs)) t.push(tile(cat, fmt(q('len', sum(cs,'len')), 1), U('len')[1]));
          } else {
            t.push(tile('Pieces', fmtInt(sum(rs,'n'))));
            for (const [cat, cs] of byCat(rs)) t.push(tile(cat, fmtInt(sum(cs,'n')), 'pcs'));
          }
          return `<div class="stats">${t.join('')}</div>`;
        }

        function renderMain(){
          save();
          const F = {};
          for (const s of SECTIONS) F[s] = ROWS[s].filter(r=>passes(r));
          const tabN = {countable:fmtInt(sum(F.countable,'n')), linear:`${fmt(q('len', sum(F.linear,'len')), 0)} ${U('len')[1]}`, fittings:fmtInt(sum(F.fittings,'n'))};
          let h = '<nav class="tabs">' + SECTIONS.filter(s=>ROWS[s].length || s==='countable').map(s=>
            `<button class="tab${S.tab===s?' on':''}" data-act="tab" data-tab="${s}">${SEC[s].title}<span class="n">${tabN[s]}</span></button>`).join('') + '</nav>';
          const chips = [];
          for (const [k, label] of FILTERS) for (const v of S.f[k])
            chips.push(`<span class="fchip"><span class="muted">${esc(label)}</span><b>${esc(optLabel(k, v))}</b><button data-act="rm-filter" data-k="${k}" data-v="${esc(v)}" title="Remove">×</button></span>`);
          if (S.q) chips.push(`<span class="fchip"><span class="muted">Search</span><b>${esc(S.q)}</b><button data-act="rm-search" title="Remove">×</button></span>`);
          if (chips.length) h += `<div class="chips">${chips.join('')}</div>`;
          const sec = S.tab, rs = F[sec];
          h += statsHtml(sec, rs);
          if (ROWS[sec].length) h += editorHtml('sec:'+sec, sec, sectionAvail(sec), S.layout[sec], false);
          if (rs.length) h += byCat(rs).map(([cat, cs])=>cardHtml(sec, cat, cs)).join('');
          else {
            // Filtering to Pipes while standing on the Countable tab showed four zeros and "no
            // countable elements match" - which reads as a broken report, when the 1,128 pipes are
            // simply one tab over. Say where they went.
            const elsewhere = SECTIONS.filter(s => s !== sec && F[s].length);
            h += `<div class="empty">${SEC[sec].empty}` + (elsewhere.length
              ? '<div style="margin-top:14px">' + elsewhere.map(s => {
                  const n = s === 'linear'
                    ? `${fmt(q('len', sum(F[s], 'len')), 1)} ${U('len')[1]}`
                    : `${fmtInt(sum(F[s], 'n'))} item${sum(F[s], 'n') === 1 ? '' : 's'}`;
                  return `<button class="btn" data-act="tab" data-tab="${s}" style="margin:0 4px">`
                       + `${n} in ${esc(SEC[s].title)} →</button>`;
                }).join('') + '</div>'
              : '') + '</div>';
          }
          document.getElementById('main').innerHTML = h;
          document.querySelectorAll('[data-act="units"]').forEach(b=>b.classList.toggle('on', b.dataset.v===S.units));
        }
        function renderAll(){ renderSide(); renderMain(); }

        // ---------------------------------------------------------------- events
        document.addEventListener('click', e=>{
          const t = e.target;
          const img = t.closest('img.th');
          if (img){ openLb(img.dataset.lbl); return; }
          if (t.closest('#lb')){ closeLb(); return; }
          const pill = t.closest('.pill');
          if (pill){ togglePill(pill.closest('[data-scope]').dataset.scope, pill.dataset.row, pill.dataset.f); renderMain(); return; }
          const b = t.closest('[data-act]');
          if (b && b.tagName !== 'SELECT'){
            const act = b.dataset.act, holder = b.closest('[data-scope]');
            const scope = b.dataset.scope || (holder && holder.dataset.scope);
            const k = b.dataset.k;
            switch (act){
              case 'tab': S.tab = b.dataset.tab; window.scrollTo(0, 0); break;
              case 'units': S.units = b.dataset.v; break;
              case 'card': { const ck = b.closest('.card').dataset.card; if (S.closedCards[ck]) delete S.closedCards[ck]; else S.closedCards[ck] = 1; break; }
              case 'edit-cat': if (EDIT_OPEN.has(scope)) EDIT_OPEN.delete(scope); else EDIT_OPEN.add(scope); break;
              case 'close-cat': EDIT_OPEN.delete(scope); break;
              case 'reset-cat': delete S.catLayout[parseScope(scope).key]; EDIT_OPEN.delete(scope); break;
              case 'reset-layout': S.layout = clone(DEFAULT_LAYOUT); S.catLayout = {}; break;
              case 'expand': GOPEN.def = true; GOPEN.t.clear(); break;
              case 'collapse': GOPEN.def = false; GOPEN.t.clear(); break;
              case 'csv': exportCsv(); return;
              case 'print': GOPEN.def = true; GOPEN.t.clear(); renderMain(); setTimeout(()=>window.print(), 50); return;
              case 'fb-toggle': if (FB_OPEN.has(k)) FB_OPEN.delete(k); else FB_OPEN.add(k); renderSide(); return;
              case 'fb-all': {
                const shown = [...document.querySelectorAll(`.opts[data-k="${k}"] .opt:not(.hide) input`)].map(i=>i.value);
                S.f[k] = [...new Set(S.f[k].concat(shown))]; renderAll(); return; }
              case 'fb-none': S.f[k] = []; renderAll(); return;
              case 'clear-all': for (const [fk] of FILTERS) S.f[fk] = []; S.q = ''; renderAll(); return;
              case 'rm-filter': S.f[k] = S.f[k].filter(v=>v!==b.dataset.v); renderAll(); return;
              case 'rm-search': S.q = ''; renderAll(); return;
              default: return;
            }
            renderMain(); return;
          }
          const gr = t.closest('tr.g[data-gid]');
          if (gr){ const id = gr.dataset.gid; if (GOPEN.t.has(id)) GOPEN.t.delete(id); else GOPEN.t.add(id); renderMain(); }
        });
        document.addEventListener('change', e=>{
          const t = e.target;
          if (t.dataset.fk){
            const k = t.dataset.fk;
            S.f[k] = t.checked ? [...new Set(S.f[k].concat([t.value]))] : S.f[k].filter(v=>v!==t.value);
            renderAll(); return;
          }
          if (t.dataset.act==='preset' && t.value!==''){
            const scope = t.closest('[data-scope]').dataset.scope, p = PRESETS[parseScope(scope).sec][+t.value];
            const L = layoutRef(scope); L.g = p[1].slice(); L.c = p[2].slice(); renderMain();
          }
        });
        let qTimer;
        document.addEventListener('input', e=>{
          const t = e.target;
          if (t.id==='q'){ clearTimeout(qTimer); qTimer = setTimeout(()=>{ S.q = t.value.trim(); renderMain(); }, 200); }
          else if (t.classList.contains('fs')) applyFind(t);
        });
        // drag pills to reorder (within the same row of the same editor)
        let DRAG = null;
        document.addEventListener('dragstart', e=>{
          const p = e.target.closest && e.target.closest('.pill.on');
          if (!p) return;
          DRAG = {scope:p.closest('[data-scope]').dataset.scope, row:p.dataset.row, f:p.dataset.f};
          p.classList.add('drag'); e.dataTransfer.effectAllowed = 'move'; e.dataTransfer.setData('text/plain', p.dataset.f);
        });
        document.addEventListener('dragover', e=>{
          if (!DRAG) return;
          const p = e.target.closest('.pills');
          if (!p || p.dataset.row !== DRAG.row || p.closest('[data-scope]').dataset.scope !== DRAG.scope) return;
          e.preventDefault();
          document.querySelectorAll('.pill.over').forEach(x=>x.classList.remove('over'));
          const over = e.target.closest('.pill.on');
          if (over && over.dataset.f !== DRAG.f) over.classList.add('over');
        });
        document.addEventListener('drop', e=>{
          if (!DRAG) return;
          const p = e.target.closest('.pills');
          if (!p || p.dataset.row !== DRAG.row) return;
          e.preventDefault();
          const over = e.target.closest('.pill.on');
          movePill(DRAG.scope, DRAG.row, DRAG.f, over && over.dataset.f !== DRAG.f ? over.dataset.f : null);
          DRAG = null; renderMain();
        });
        document.addEventListener('dragend', ()=>{ DRAG = null; document.querySelectorAll('.pill.drag,.pill.over').forEach(x=>x.classList.remove('drag','over')); });
        document.addEventListener('keydown', e=>{ if (e.key==='Escape') closeLb(); });

        function openLb(lbl){
          if (!SHOTS[lbl]) return;
          document.getElementById('lb-img').src = SHOTS[lbl];
          document.getElementById('lb-cap').textContent = lbl;
          document.getElementById('lb').classList.add('on');
        }
        function closeLb(){ document.getElementById('lb').classList.remove('on'); }

        // ---------------------------------------------------------------- CSV: every section, current filters + layouts
        function exportCsv(){
          const L = U('len')[1], A = U('area')[1], V = U('vol')[1];
          const recs = [];
          for (const sec of SECTIONS){
            for (const [cat, rs] of byCat(ROWS[sec].filter(r=>passes(r)))){
              const {g, c} = effLayout(sec, cat), dims = g.concat(c);
              sortBy(group(rs, dims), dims).forEach(r=>recs.push({sec, cat, dims, r}));
            }
          }
          const maxC = Math.max(0, ...recs.map(x=>x.dims.includes('cn') ? (x.r.cn||[]).length : 0));
          const head = ['Section','Category','Kind','Model','Level','System Type','System Name','Family','Type','Size','Overall Size']
            .concat([...Array(maxC).keys()].map(i=>'C'+(i+1))).concat(['Angle','Count',`Length (${L})`,`Area (${A})`,`Volume (${V})`]);
          const lines = [head];
          for (const {sec, cat, dims, r} of recs){
            const v = f => dims.includes(f) ? val(r, f) : '';
            const cn = dims.includes('cn') ? (r.cn||[]).slice() : [];
            while (cn.length < maxC) cn.push('');
            lines.push([SEC[sec].title, cat, v('kind'), v('m'), v('lvl'), v('st'), v('sn'), v('fam'), v('typ'), v('size'), v('ov')]
              .concat(cn).concat([v('ang'), r.n, r.len ? q('len', r.len).toFixed(3) : '',
                r.area ? q('area', r.area).toFixed(3) : '', r.vol ? q('vol', r.vol).toFixed(3) : '']));
          }
          const csv = '\uFEFF' + lines.map(l=>l.map(x=>{ const s = String(x==null?'':x);
            return /[",\n;]/.test(s) ? '"' + s.replace(/"/g,'""') + '"' : s; }).join(',')).join('\r\n');
          const a = document.createElement('a');
          a.href = URL.createObjectURL(new Blob([csv], {type:'text/csv;charset=utf-8'}));
          a.download = (D.file_stem || 'qto') + '_view.csv';
          document.body.appendChild(a); a.click(); a.remove();
        }

        renderAll();
        """;

    /// <summary>
    /// A private alias that forwards to ValueFormatter.EncodeHtml, so callers in this class can use
    /// a short name. It returns whatever that method returns for the same input, with no extra
    /// handling of its own.
    /// </summary>
    private static string Esc(string s) => ValueFormatter.EncodeHtml(s);

    /// <summary>
    /// URL-safe model codename: every character other than a letter, a digit, '-' or '_'
    /// becomes '_', and leading and trailing underscores are trimmed.
    /// </summary>
    public static string SanitizeName(string s)
    {
        // The builder gets exactly one character per input character, so before trimming the
        // result has the same length as the input. No character is dropped here; disallowed ones
        // are only replaced.
        System.Text.StringBuilder sb = new();
        // A null argument is replaced by StringDecoder.GetString18() before the loop, so the loop
        // runs over that value instead of null. char.IsLetterOrDigit is Unicode-aware, so letters
        // such as 'é' or 'Ж' are kept. A character outside the Basic Multilingual Plane arrives as
        // two surrogate chars, neither of which is a letter, and becomes two underscores. For
        // example, "Site A.rvt" maps the space and the dot to '_' and yields "Site_A_rvt".
        foreach (char c in s ?? StringDecoder.GetString18())
            sb.Append(char.IsLetterOrDigit(c) || c == '-' || c == '_' ? c : '_');
        // Trim('_') removes only the leading and trailing runs of underscores; interior runs stay.
        // For example, "  Plant (Rev 2) " becomes "__Plant__Rev_2__" after the loop and
        // "Plant__Rev_2" after the trim. An input made only of spaces or punctuation, such as
        // "..", maps to "__" and trims to nothing, which the next check handles.
        string keep = sb.ToString().Trim('_');
        // Nothing survived: fall back rather than ship an empty stem.
        if (keep.Length <= 0) return StringDecoder.llu();
        // This line is reached only when at least one letter, digit or hyphen survived the trim.
        // The result therefore contains only letters, digits, '-' and '_', and never starts or
        // ends with an underscore. Hyphens are not trimmed, so "-x-" is returned as it is.
        return keep;
    }

    /// <summary>
    /// With WriteIndented set to false, the serializer emits JSON with no line breaks or
    /// indentation between tokens. The options are held in one static readonly instance because
    /// JsonSerializerOptions caches type metadata per instance and locks itself after first use.
    /// Reusing the same instance therefore avoids repeating that setup on every call.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions Opts = new() { WriteIndented = false };
}
