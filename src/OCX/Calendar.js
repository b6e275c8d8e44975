// 行事曆: DefaultPage.jsCalendar 載入本檔, GetCal 產生 calendar(日期欄位, 'http://主機/虛擬目錄/OCX/Calendar1.htm')
// 開啟日期選擇頁, 選到的日期以 yyyy/MM/dd 寫回日期欄位 (由 Calendar1.htm 經 window.opener.calendarBox 寫回)
var calendarBox = null;
function calendar(box, url) {
	calendarBox = box;
	window.open(url, 'FENLANIXCalendar', 'width=280,height=120');
}
