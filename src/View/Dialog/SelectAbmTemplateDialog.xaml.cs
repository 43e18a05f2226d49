/*
 * Lets the user pick one item from the given list and, when that item has page counts, one page
 * count. Callers read SelectedItemData and SelectedPageNum after the dialog returns true. Both
 * combo boxes hold a placeholder entry at index 0, so item index n maps to list element n-1. Each
 * item selection rebuilds the page list, and every selection change in either box recomputes
 * whether OK can be pressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using RenvaRen.Data.AbmLinkage;
using RenvaRen.Util.Extension;
using RenvaRen.Util;

namespace RenvaRen.View.Dialog {
	/// <summary>
	/// SelectAbmTemplateDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class SelectAbmTemplateDialog : Window {

		private List<AbmItemData> mAbmItems;

		public AbmItemData SelectedItemData {
			get {
				return this.cbItems.SelectedItem as AbmItemData;
			}
		}

		/// <summary>
		/// Returns 0 when nothing is selected or the placeholder is selected; otherwise it parses
		/// the chosen entry's text, so a page entry of 4 yields 4.
		/// </summary>
		public int SelectedPageNum {
			get {
				if (this.cbPages.SelectedItem == null) {
					return 0;
				}
				if (this.cbPages.SelectedItem.ToString() == NO_ITEM_STRING) {
					return 0;
				}
				return Int32.Parse(this.cbPages.SelectedItem.ToString());
			}
		}

		/// <summary>
		/// テンプレート未使用文言
		/// </summary>
		private readonly string NO_ITEM_STRING;


		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SelectAbmTemplateDialog(List<AbmItemData> items) {
			InitializeComponent();

			NO_ITEM_STRING = AppWords.GetString("IDS_SELECT_TEMPLATE_ITEM_NOT_SELECTED");

			this.mAbmItems = items;

			this.OverrideDefaultFontToMeiryoUIifWin7();

			// 元の ListBoxItem を削除
			this.cbItems.Items.Clear();
			this.cbPages.Items.Clear();

			// The placeholder item takes the not-selected text as its Name and sits at index 0,
			// ahead of every real item.
			this.cbItems.Items.Add(new AbmItemData() { Name = NO_ITEM_STRING });
			this.cbPages.Items.Add(NO_ITEM_STRING);
			foreach (var item in this.mAbmItems) {
				this.cbItems.Items.Add(item);
			}

			// The page box stays disabled until an item with a non-empty page list is chosen.
			this.cbPages.IsEnabled = false;

			this.cbItems.SelectedIndex = 0;
			this.cbPages.SelectedIndex = 0;
		}

		/// <summary>
		/// OKボタンが押された時の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnOK_Click( object sender, RoutedEventArgs e ) {
			this.DialogResult = true;
		}

		/// <summary>
		/// ComboBoxの選択変更
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {

			// ページComboBox の初期化
			this.cbPages.Items.Clear();
			this.cbPages.Items.Add(NO_ITEM_STRING);
			this.cbPages.IsEnabled = false;

			// 選択されたアイテムによって、
			// ページComboBox の挙動が変わる
			if (this.cbItems.SelectedIndex > 0) {
				// Subtract one to skip the placeholder, so combo index 2 reads mAbmItems[1].
				var adInd = this.cbItems.SelectedIndex - 1;
				if (this.mAbmItems[adInd].PageCountList.Any()) {
					foreach (var page in this.mAbmItems[adInd].PageCountList) {
						this.cbPages.Items.Add(page);
					}
					this.cbPages.IsEnabled = true;
				}
			}

			this.cbPages.SelectedIndex = 0;
			this.UpdateOkButtonState();
		}

		/// <summary>
		/// ページComboBoxの選択変更
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ComboBoxPage_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			this.UpdateOkButtonState();
		}

		private void UpdateOkButtonState() {
			var items = this.cbItems.SelectedIndex;
			var pages = this.cbPages.SelectedIndex;

			// どちらも指定なしならUpdateを押せない
			if (items == 0) {
				this.btnOK.IsEnabled = false;
				return;
			}

			// 指定している余白に対し、ページ数の指定がないならどの余白でも使用可能
			if (this.mAbmItems[items - 1].PageCountList.Count == 0) {
				this.btnOK.IsEnabled = true;
				return;
			}

			// Page index 0 is the placeholder, so only a real page choice enables OK here.
			if (pages > 0) {
				this.btnOK.IsEnabled = true;
				return;
			}

			// 指定している余白に対し使用ページの指定もないならUpdateを押せない
			this.btnOK.IsEnabled = false;
		}
	}
}
