// The web console's one client script: the message boxes (warning WB, message MB, attention AB) that
// the pages' code shows and hides, the pop-up windows (mask, shadow, window) and the focus tracking
// that GlobalMethods' control attributes use.
var ElementInFocus = null;

// The box of the given id; created at the top of the page's form when the markup has none.
function GetMessageBox(id) {
	var box = document.getElementById(id);
	if (!box) {
		box = document.createElement('div');
		box.id = id;
		box.className = 'messagebox messagebox_' + id;
		box.style.display = 'none';
		var holder = document.forms.length > 0 ? document.forms[0] : document.body;
		holder.insertBefore(box, holder.firstChild);
	}
	return box;
}

function DisplayMessageBox(id, text) {
	var box = GetMessageBox(id);
	box.innerHTML = text;
	box.style.display = '';
}

function HideMessageBox(id) {
	var box = document.getElementById(id);
	if (box) {
		box.style.display = 'none';
	}
}

function DisplayWB(text) { DisplayMessageBox('WB', text); }
function HideWB() { HideMessageBox('WB'); }
function DisplayMB(text) { DisplayMessageBox('MB', text); }
function HideMB() { HideMessageBox('MB'); }
function DisplayAB(text) { DisplayMessageBox('AB', text); }
function HideAB() { HideMessageBox('AB'); }
function HideAllMessages() { HideWB(); HideMB(); HideAB(); }

function SetDisplay(ids, value) {
	for (var i = 0; i < ids.length; i++) {
		var element = document.getElementById(ids[i]);
		if (element) {
			element.style.display = value;
		}
	}
}

// Shows a pop-up: the mask over the page, the shadow and the window.
function DisplayPopup(mask, shadow, popupWindow) {
	SetDisplay([mask, shadow, popupWindow], '');
}

// Hides a pop-up; name is the pop-up's name in the page (NAGDIV, FILETYPES, ...).
function HidePopup(mask, shadow, popupWindow, name) {
	SetDisplay([mask, shadow, popupWindow], 'none');
}

// The licence / evaluation reminder of Content.aspx.
function DisplayNagDIV(mask, shadow, popupWindow) {
	DisplayPopup(mask, shadow, popupWindow);
}

// Shows or hides a chart block of the history detail pages (the chart check boxes).
function ShowHideChart(show, id) {
	SetDisplay([id], show ? '' : 'none');
}

// With anonymization on, the hashed user and IP links of the hidden downloads page filter nothing: they are made plain text.
function changeHref() {
	var links = document.querySelectorAll('.disabledColumns a');
	for (var i = 0; i < links.length; i++) {
		links[i].removeAttribute('href');
	}
}

// Report grids (row click and right click): the row's index goes into the form field radGridClickedRowIndex,
// which the report's menu handler reads, and the report's context menu RadMenu1 opens at the pointer.
function ShowReportMenu(row, e) {
	e = e || window.event;
	var field = document.getElementById('radGridClickedRowIndex');
	if (field) {
		field.value = row.getAttribute('data-item-index');
	}
	if (e.stopPropagation) {
		e.stopPropagation();
	}
	if (window['RadMenu1']) {
		window['RadMenu1'].show(e);
	}
	return false;
}
