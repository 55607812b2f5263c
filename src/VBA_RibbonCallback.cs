/*
 * Holds the add-in's whole ribbon as one XML constant. The XML defines a single tab whose groups
 * switch between the two decrees, run the check, fix, undo, spelling and clear-marks commands,
 * insert header and closing tables at a chosen level or orientation, toggle display marks, open
 * the sample and guide documents, and reach settings, info, the web page and uninstall. Office
 * reads the control attributes: static labels stay fixed, while get* callbacks supply labels,
 * images, pressed states, text and the selected index on demand.
 */
namespace DALNELOR.TheThucVanBan
{
    /// <summary>
    /// The add-in's ribbon (custom UI, 2009/07 schema), returned by DALNELORAddin.GetCustomUI. Every
    /// callback named here is a public method of DALNELORAddin with the signature Office uses for
    /// that control type.
    /// </summary>
    public static class VBA_RibbonCallback
    {
        /// <summary>
        /// The closing quotes sit at column 0, so the raw literal strips no indentation and keeps
        /// every line as written. Control ids must stay unique across the XML. The dropDown's item
        /// order gives index 0 to NĐ 13 and index 1 to NĐ 30, the same numbers CheckMode uses, so
        /// reordering the items changes what each index means. The editBox's maxLength of 3 allows
        /// input such as "100". OnChenBangCuoiClicked and OnChenBangCuoiCustomClicked are each the
        /// onAction of two controls.
        /// </summary>
        public const string RIBBON_XML = """
<customUI xmlns="http://schemas.microsoft.com/office/2009/07/customui" onLoad="OnRibbonLoad">
  <ribbon>
    <tabs>
      <tab id="tabTheThucVanBan" label="Thể thức văn bản">
        <group id="grpChuan" label="Thể thức chuẩn">
          <button id="btnChuanChinh" size="large" getLabel="GetStandardMainLabel" getImage="GetStandardMainImage" onAction="OnToggleStandardClicked" supertip="Chuyển giữa NĐ 13/2023 và NĐ 30/2020" />
          <dropDown id="ddChuan" label="Nghị định" getSelectedItemIndex="GetSelectedStandardIndex" onAction="OnStandardIndexChanged">
            <item id="itmND13" label="NĐ 13/2023/NĐ-CP" />
            <item id="itmND30" label="NĐ 30/2020/NĐ-CP" />
          </dropDown>
        </group>
        <group id="grpSoatLoi" label="Soát lỗi">
          <button id="btnSoatLoi" size="large" label="Soát lỗi" onAction="OnSoatLoiClicked" />
          <button id="btnTuDongSua" size="large" label="Tự động sửa" onAction="OnTuDongSuaClicked" />
          <button id="btnHoanTac" label="Hoàn tác" onAction="OnHoanTacSuaClicked" />
          <button id="btnSoatChinhTa" label="Soát chính tả" onAction="OnSoatChinhTaClicked" />
          <button id="btnXoaDanhDau" label="Xóa đánh dấu" onAction="OnXoaDanhDauClicked" />
          <checkBox id="chkKiemTraDuongKe" label="Kiểm tra đường kẻ" getPressed="GetKiemTraDuongKe" onAction="OnToggleKiemTraDuongKe" />
          <editBox id="btn_DuongKeSaiSo" label="Sai số (%)" sizeString="100" maxLength="3" getText="GetDuongKeSaiSo" onChange="OnDuongKeSaiSoChanged" />
        </group>
        <group id="grpBangDau" label="Bảng đầu">
          <splitButton id="splChenBangDau" size="large">
            <button id="btnChenBangDau" getLabel="GetChenBangDauLabel" getSupertip="GetChenBangDauSupertip" onAction="OnChenBangDauClicked" />
            <menu id="mnuChenBangDau">
              <button id="btnChenBangDauAuto" label="Tự động" onAction="OnChenBangDauAutoClicked" />
              <button id="btnChenBangDauDoc" label="Khổ dọc" onAction="OnChenBangDauDocClicked" />
              <button id="btnChenBangDauNgang" label="Khổ ngang" onAction="OnChenBangDauNgangClicked" />
            </menu>
          </splitButton>
          <menu id="mnuCapBangDau" label="Cấp đơn vị" size="large">
            <button id="btnCapTCT" getLabel="GetCapTCTLabel" getSupertip="GetCapTCTSupertip" onAction="OnChenCapTCTClicked" />
            <button id="btnCapCT" getLabel="GetCapCTLabel" getSupertip="GetCapCTSupertip" onAction="OnChenCapCTClicked" />
            <button id="btnCapDL" getLabel="GetCapDLLabel" getSupertip="GetCapDLSupertip" onAction="OnChenCapDLClicked" />
            <button id="btnCapEVN" getLabel="GetCapEVNLabel" getSupertip="GetCapEVNSupertip" onAction="OnChenCapEVNClicked" />
            <button id="btnCapCustom" getLabel="GetCapCustomLabel" getSupertip="GetCapCustomSupertip" onAction="OnChenCapCustomClicked" />
          </menu>
        </group>
        <group id="grpBangCuoi" label="Bảng cuối">
          <splitButton id="splChenBangCuoi" size="large">
            <button id="btnChenBangCuoi" getLabel="GetChenBangCuoiLabel" getSupertip="GetChenBangCuoiSupertip" onAction="OnChenBangCuoiClicked" />
            <menu id="mnuChenBangCuoi">
              <button id="btnChenCuoiAuto" label="Tự động" onAction="OnChenCuoiAutoClicked" />
              <button id="btnChenCuoiDoc" label="Khổ dọc" onAction="OnChenCuoiDocClicked" />
              <button id="btnChenCuoiNgang" label="Khổ ngang" onAction="OnChenCuoiNgangClicked" />
            </menu>
          </splitButton>
          <menu id="mnuCapBangCuoi" label="Cấp bảng cuối" size="large">
            <button id="btnChenBangCuoi1" getLabel="GetChenBangCuoi1Label" getSupertip="GetChenBangCuoi1Supertip" onAction="OnChenBangCuoiClicked" />
            <button id="btnChenBangCuoi2" getLabel="GetChenBangCuoi2Label" getSupertip="GetChenBangCuoi2Supertip" onAction="OnChenBangCuoiCustomClicked" />
            <button id="btnBangCuoiCustom" label="Bảng cuối tùy chỉnh" onAction="OnChenBangCuoiCustomClicked" />
          </menu>
        </group>
        <group id="grpHienThi" label="Hiển thị">
          <toggleButton id="tglAnGhiChuKhiIn" label="Ẩn ghi chú khi in" getPressed="GetAnGhiChuKhiInPressed" onAction="OnAnGhiChuKhiInToggled" />
          <checkBox id="chkShowBoundaries" label="Ranh giới văn bản" getPressed="GetShowBoundaries" onAction="OnToggleBoundaries" />
          <checkBox id="chkShowCropMarks" label="Dấu cắt xén" getPressed="GetShowCropMarks" onAction="OnToggleCropMarks" />
          <checkBox id="chkShowAllMarks" label="Hiện mọi dấu" getPressed="GetShowAllMarks" onAction="OnToggleAllMarks" />
        </group>
        <group id="grpMau" label="Mẫu và hướng dẫn">
          <button id="btnXemMau" size="large" label="Mẫu văn bản" onAction="OnXemMauND30Clicked" />
          <button id="btnHuongDan" label="Hướng dẫn (PDF)" onAction="OnXemBangHD05Clicked" />
        </group>
        <group id="grpHeThong" label="Hệ thống">
          <button id="btnCauHinh" size="large" label="Cấu hình" onAction="OnCauHinhClicked" />
          <button id="btnThongTin" label="Thông tin" onAction="OnThongTinClicked" />
          <button id="btnTrangWeb" label="Trang web" onAction="OnOpenDriveUpdateClicked" />
          <button id="btnGoCaiDat" label="Gỡ cài đặt" onAction="OnGoCaiDatClicked" />
        </group>
      </tab>
    </tabs>
  </ribbon>
</customUI>
""";
    }
}
