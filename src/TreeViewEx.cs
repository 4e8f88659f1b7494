/*
 * Tree view that supports in-place renaming of items derived from EditingBase. F2 or BeginEdit
 * flags the selected item as editing, finds the TextBox in its container, remembers its text and
 * hooks key and focus handlers. Enter or losing focus pushes the text to its binding source, while
 * Escape restores the remembered text. In every case the handlers are then removed. The
 * SelectedItem setter selects through the item's container.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ArtHistoryFlashcards
{
  public class TreeViewEx : TreeView
  {
    public new object SelectedItem
    {
      get { return base.SelectedItem; }
      set
      {
        if (base.SelectedItem != value)
        {
          // If no container has been generated for the item, the selection is left unchanged.
          var item = this.GetContainerFromItem(value);
          if (item != null)
            item.IsSelected = true;
        }
      }
    }

    public IList SelectedItems
    {
      get { return _selectedItems; }
    }

    protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
    {
      // Returns without calling the base method, so the base handling of selection changes does
      // not run.
      return;
    }

    string _editingText;
    List<EditingBase> _selectedItems = new List<EditingBase>();

    protected override void OnKeyUp(KeyEventArgs e)
    {
      base.OnKeyUp(e);
      if (e.Key == Key.F2)
        BeginEdit();
    }
    public void BeginEdit()
    {
      EditingBase item = SelectedItem as EditingBase;
      if (item != null)
        item.IsEditing = true;

      if (SelectedItem == null)
        return;

      var container = this.GetContainerFromItem(SelectedItem);
      var textbox = VisualHelper.FindVisualChild<TextBox>(container);

      if (textbox == null)
        return;

      // Kept so that Escape can put the original text back.
      _editingText = textbox.Text;
      textbox.SelectionStart = textbox.Text.Length;
      textbox.KeyUp += new KeyEventHandler(textbox_KeyUp);
      textbox.LostFocus += new RoutedEventHandler(textbox_LostFocus);
      textbox.Focus();
    }

    void EndEdit(TextBox textbox, bool result = true)
    {
      (textbox.GetBindingExpression(TextBox.TextProperty).DataItem as EditingBase).IsEditing = false;

      if (!result)
      {
        textbox.Text = _editingText;
      }
      else
      {
        textbox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
      }

      // Unhooking here stops the focus loss that follows Enter or Escape from ending the edit a
      // second time.
      textbox.LostFocus -= new RoutedEventHandler(textbox_LostFocus);
      textbox.KeyUp -= new KeyEventHandler(textbox_KeyUp);
    }
    void textbox_KeyUp(object sender, KeyEventArgs e)
    {
      if ((e.Key == Key.Escape) || (e.Key == Key.Enter))
      {
        EndEdit(sender as TextBox, e.Key == Key.Enter);
      }
    }

    void textbox_LostFocus(object sender, RoutedEventArgs e)
    {
      EndEdit(sender as TextBox, true);
    }

    #region for Multi-select
    bool Control
    {
      get { return KeyboardTools.IsKeyDown(ModifierKeys.Control); }
    }
    #endregion
  }
}
