/*
 * Shows a tree of phonebook directories and a grid of the contacts in the selected directory, and
 * saves every change through PhonebookHandler. OnLoaded creates the handler and the list bound to
 * the grid, then RefreshPage reloads the directory tree from the store, rebuilds the TreeView item
 * by item and copies the selected directory's DirectoryEntries into that list. Tree selection,
 * context menu clicks and grid edit events then drive adding, renaming, deleting, moving,
 * importing and exporting. Each action writes to the store first and then patches the cached
 * directory objects, or reloads everything. The handler, the cached tree, the bound list and the
 * _inRoot flag are shared by all of these handlers.
 */
using C1.WPF.DataGrid;
using DataGridBeginningEditEventArgs = C1.WPF.DataGrid.DataGridBeginningEditEventArgs;
using DataGridCell = C1.WPF.DataGrid.DataGridCell;
using Microsoft.Win32;
using PhonebookServer.DataAPI;
using PhonebookServer.Lang;
using PhonebookServer.Utils;
using PhonebookServer.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;

namespace PhonebookServer.Pages
{
    public partial class TelephoneBook : Page
    {
        /// <summary>
        /// Used as the MaxLength of the text box shown when a directory is created or renamed, so a
        /// name typed there has at most 10 characters.
        /// </summary>
        private const int PROMPT_MAX_LEN = 10;
        /// <summary>
        /// Created in OnLoaded, so every handler that uses it assumes the page has loaded first.
        /// </summary>
        private PhonebookHandler _handler = null;
        /// <summary>
        /// The directory tree from the last RefreshPage, with nesting held in SubDirectorys.
        /// GetCurrentDirectory searches it when no tree item is selected.
        /// </summary>
        private SylaraIPPhoneDirectoryList _directorys = null;
        /// <summary>
        /// Set to true by a left click on the tree and set to false when an item is selected or
        /// RefreshPage picks the first item. ExportContacts and ExportDir read it to choose between
        /// the whole phonebook and the selected directory.
        /// </summary>
        private bool _inRoot = false;
        /// <summary>
        /// The directory RefreshPage should select again after rebuilding the tree. Null means the
        /// first top-level directory is selected.
        /// </summary>
        private SylaraIPPhoneDirectory _activeDirectory = null;
        /// <summary>
        /// The default view over _contacts. It stays null until OnLoaded runs, and the refresh code
        /// only touches the grid once it is set.
        /// </summary>
        private System.ComponentModel.ICollectionView view = null;
        /// <summary>
        /// The grid's backing list. It is cleared and refilled in place, so the view obtained in
        /// OnLoaded keeps pointing at the right collection.
        /// </summary>
        private List<DirectoryEntry> _contacts = null;
        /// <summary>
        /// A snapshot taken in OnBeginningEdit, so OnCommittedRowEdit can compare the row as it was
        /// before the edit with the row after it.
        /// </summary>
        private DirectoryEntry _oldContact = null;

        /// <summary>
        /// Wires the tree's mouse handlers only. The handler and contact data are created later, in
        /// OnLoaded.
        /// </summary>
        public TelephoneBook(MainWindow window)
        {
            InitializeComponent();

            // Builds the context menu with root-level choices. Each item's own right-click handler
            // marks the event handled, so this handler only runs for clicks that no item consumed.
            dirsTree.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(TreeViewItemMouseDown);
            // A left click on the tree marks the root as the target. TreeViewItemSelected clears
            // the flag again when an item gets selected.
            dirsTree.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler((object sender, MouseButtonEventArgs e) =>
            {
                _inRoot = true;
                dirsTree.Focus();
            });
        }

        /// <summary>
        /// ImportDir also calls this, with null arguments, to start over. Each call replaces the
        /// handler and the backing list, then rebuilds the whole page.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _handler = new PhonebookHandler();
            _contacts = new List<DirectoryEntry>();
            //显示联系人信息
            ContactsGrid.ItemsSource = _contacts;

            // This is the same default view the grid uses for this list, so view.Refresh redraws
            // the grid after the list changes.
            view = CollectionViewSource.GetDefaultView(_contacts);

            RefreshPage();
        }

        /// <summary>
        /// Discards the current tree and rebuilds it from a fresh store read. Passing a directory
        /// keeps it selected and its ancestors expanded; passing nothing selects the first
        /// top-level directory.
        /// </summary>
        private void RefreshPage(SylaraIPPhoneDirectory activeDirectory = null)
        {
            _activeDirectory = activeDirectory;
            _directorys = _handler.GetDirectorys();

            dirsTree.Items.Clear();
            if (_directorys != null && _directorys.Count > 0)
            {
                DirectorysRender(_activeDirectory);

                if (_activeDirectory == null)
                {
                    // Items[0] exists here because the count was checked above and
                    // DirectorysRender adds one top-level item per top-level directory.
                    TreeViewItem firstItem = dirsTree.Items[0] as TreeViewItem;
                    firstItem.IsSelected = true;
                    _inRoot = false;
                }

                ContactsRender();
            }
            else
            {
                if (view != null)
                {
                    _contacts.Clear();
                    // List<T> raises no change notifications, so the grid is detached and
                    // reattached to make it read the cleared list again.
                    ContactsGrid.ItemsSource = null;
                    ContactsGrid.ItemsSource = _contacts;
                    // New rows are allowed only while a directory exists, because a new
                    // contact needs a directory id.
                    if (_directorys == null || _directorys.Count == 0) ContactsGrid.CanUserAddRows = false;
                    view.Refresh();
                }
            }

            // Must run after the tree is rebuilt, because InitDirCBox leaves the tree's selected
            // directory out of the move targets.
            InitDirCBox(_directorys);
        }

        /// <summary>
        /// Returns the directory behind the selected tree item. With no selection it falls back to
        /// looking up _activeDirectory by Id in the freshly loaded tree, so it returns the reloaded
        /// object rather than an older copy. It returns null when there is neither.
        /// </summary>
        private SylaraIPPhoneDirectory GetCurrentDirectory()
        {
            TreeViewItem item = dirsTree.SelectedItem as TreeViewItem;
            if (item != null)
            {
                SylaraIPPhoneDirectory directory = item.Tag as SylaraIPPhoneDirectory;
                return directory;
            }
            else
            {
                if (_activeDirectory != null)
                {
                    // The lookup goes by Id, so it still works after RefreshPage has replaced
                    // every directory object.
                    SylaraIPPhoneDirectory directory = _handler.FindDirectoryById(_activeDirectory.Id, _directorys);
                    return directory;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Turns on adding rows and shows the contacts only when a directory is current. Otherwise
        /// the grid is left as it was.
        /// </summary>
        private void ContactsRender()
        {
            SylaraIPPhoneDirectory currentDirectory = GetCurrentDirectory();
            if (currentDirectory != null)
            {
                ContactsGrid.CanUserAddRows = true;
                RefreshContacts(currentDirectory);
            }
        }

        /// <summary>
        /// Copies the directory's array into the bound list. The list holds the same DirectoryEntry
        /// objects, so cell edits change the cached directory directly. Rows added or removed in
        /// the list do not change the array, so callers update DirectoryEntries themselves before
        /// calling this.
        /// </summary>
        private void RefreshContacts(SylaraIPPhoneDirectory directory)
        {
            if (directory.DirectoryEntries != null && directory.DirectoryEntries.Length != 0)
            {
                _contacts.Clear();
                _contacts.AddRange(directory.DirectoryEntries);
            }
            else
            {
                _contacts.Clear();
            }

            if (view != null)
            {
                ContactsGrid.ItemsSource = null;
                ContactsGrid.ItemsSource = _contacts;
                //刷新数据
                view.Refresh();
            }

            // Brings the count in the selected item's header in line with the list just shown.
            RefreshCurrentDirectory();
        }

        /// <summary>
        /// Returns false only for a duplicate, which makes the grid cancel the new row. It returns
        /// true when no directory is current or the store rejects the add, and then the cached
        /// array is left as it is.
        /// </summary>
        private bool AddContact(DirectoryEntry contact)
        {
            // New grid rows reach this through CommittingNewRow, so the current directory is the
            // one selected while the row was typed.
            SylaraIPPhoneDirectory currentDirectory = GetCurrentDirectory();
            if (currentDirectory != null)
            {
                List<DirectoryEntry> list = new List<DirectoryEntry>();

                //验证联系人是否重复-名称相同且号码相同
                if (currentDirectory.DirectoryEntries != null && currentDirectory.DirectoryEntries.Length != 0)
                {
                    // A duplicate needs both the same Name and the same Telephone. Two entries
                    // named A with numbers 100 and 200 are both accepted.
                    foreach (DirectoryEntry entry in currentDirectory.DirectoryEntries)
                    {
                        if (entry.Name == contact.Name && entry.Telephone == contact.Telephone)
                        {
                            UMessageBox.show(LangUtils.GetDynamicString("MSG_SAME_CTT"));
                            return false;
                        }
                    }
                }

                // Files the contact under the current directory in the store, and marks it with a
                // nonzero Did that OnCommittedRowEdit later checks.
                contact.Did = currentDirectory.Id;
                list.Add(contact);

                if (_handler.AddContacts(list)) LogInfoHandler.AddLog("MSG_ADD_CTT", contact.Name);
                else return true;

                // The cached array gets the object GetLastContact returns, not the row object that
                // was typed in the grid.
                contact = _handler.GetLastContact();
                List<DirectoryEntry> newList = new List<DirectoryEntry>();
                if (currentDirectory.DirectoryEntries != null && currentDirectory.DirectoryEntries.Length != 0)
                    newList.AddRange(currentDirectory.DirectoryEntries);
                newList.Add(contact);
                // Arrays have a fixed size, so the existing entries and the new one are copied
                // into a new array that replaces the old one.
                currentDirectory.DirectoryEntries = newList.ToArray();

                RefreshCurrentDirectory();
            }

            return true;
        }

        /// <summary>
        /// Saves one edited contact. The cached directory needs no change because the grid row and
        /// the cached array share the same object.
        /// </summary>
        private void ContactChange(DirectoryEntry contact)
        {
            SylaraIPPhoneDirectory currentDirectory = GetCurrentDirectory();
            if (currentDirectory != null)
            {
                List<DirectoryEntry> list = new List<DirectoryEntry>();
                list.Add(contact);
                if (_handler.ModifyContacts(list)) LogInfoHandler.AddLog("MSG_MODIFY_CTT", contact.Name);
            }
        }

        /// <summary>
        /// Does nothing unless a directory is current, because every imported contact is filed
        /// under it.
        /// </summary>
        private void ImportContacts(object sender, RoutedEventArgs e)
        {
            SylaraIPPhoneDirectory currentDirectory = GetCurrentDirectory();
            if (currentDirectory != null)
            {
                OpenFileDialog fileDialog = new OpenFileDialog();
                string tip = LangUtils.GetDynamicString("STR_FILE_PB");
                // Three filter entries share one label and differ only in pattern, one for each
                // file format the switch below can read.
                fileDialog.Filter = tip + "|*.xml|" + tip + "|*.csv|" + tip + "|*.vcf";
                if (fileDialog.ShowDialog() == true)
                {
                    string fileName = fileDialog.FileName;
                    try
                    {
                        //读取输入文件
                        List<DirectoryEntry> tempList = null;
                        // The extension is matched in lower case, so ".XML" is read as ".xml".
                        switch (System.IO.Path.GetExtension(fileName).ToLowerInvariant())
                        {
                            // Any other extension matches no case, which leaves tempList null, so
                            // the method returns before touching the store.
                            case ".xml":
                                XmlUtils xmlSub = new XmlUtils(fileName);
                                tempList = xmlSub.GetContacts();
                                break;
                            case ".csv":
                                CsvUtils csvSub = new CsvUtils(fileName);
                                tempList = csvSub.GetContacts();
                                break;
                            case ".vcf":
                                VcfUtils vcfSub = new VcfUtils(fileName);
                                tempList = vcfSub.GetContacts();
                                break;
                        }

                        if (tempList == null || tempList.Count == 0) return;
                        // Removes repeats inside the file first, judged by ContactComparer.
                        // Imported rows are then compared with the directory by that same
                        // comparer.
                        tempList = tempList.Distinct(new ContactComparer()).ToList();
                        foreach (DirectoryEntry tempContact in tempList)
                        {
                            // Every imported contact is placed in the current directory, whatever
                            // the file says.
                            tempContact.Did = currentDirectory.Id;
                        }

                        //获取不同的联系人
                        if (currentDirectory.DirectoryEntries != null && currentDirectory.DirectoryEntries.Length != 0)
                        {
                            //相同的联系人
                            IEnumerable<DirectoryEntry> inter = new List<DirectoryEntry>(currentDirectory.DirectoryEntries).Intersect(tempList, new ContactComparer());
                            //获取不同的联系人
                            tempList = tempList.Except(inter, new ContactComparer()).ToList();
                        }
                        // Only contacts the directory does not already hold get here. With file
                        // rows A, B, B and a directory holding A, Distinct leaves A and B, and the
                        // Except above leaves only B.
                        if (_handler.AddContacts(tempList)) LogInfoHandler.AddLog("MSG_IMPORT_CTT", null);

                        // Rereads the directory's contacts from the store so the cached array
                        // matches what was stored. A null result keeps the old array.
                        List<DirectoryEntry> contactlist = _handler.GetContacts(currentDirectory.Id);
                        if (contactlist != null) currentDirectory.DirectoryEntries = contactlist.ToArray();
                        RefreshContacts(currentDirectory);
                    }
                    catch (Exception ex)
                    {
                        // Any read or store failure during import is shown to the user as its
                        // message text instead of being raised.
                        UMessageBox.show(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// With the root targeted or no directory current, the whole phonebook is exported through
        /// GetContacts(0). Otherwise only the current directory's cached entries are exported.
        /// </summary>
        private void ExportContacts(object sender, RoutedEventArgs e)
        {
            SylaraIPPhoneDirectory currentDirectory = GetCurrentDirectory();

            SaveFileDialog fileDialog = new SaveFileDialog();
            fileDialog.Filter = LangUtils.GetDynamicString("STR_FILE_PB") + "|*.xml";
            fileDialog.AddExtension = true;
            if (_inRoot || currentDirectory == null)
            {
                fileDialog.FileName = LangUtils.GetDynamicString("STR_FILE_PB") + ".xml";
            }
            else
            {
                // A directory named Sales gives a suggested file name of Sales_ followed by the
                // localized phonebook label and .xml.
                fileDialog.FileName = currentDirectory.Prompt + "_" + LangUtils.GetDynamicString("STR_FILE_PB") + ".xml";
            }

            if (fileDialog.ShowDialog() == true)
            {
                System.Xml.XmlDocument doc = null;
                if (_inRoot || currentDirectory == null)
                {
                    doc = XmlUtils.CreateContacts(null, LangUtils.GetDynamicString("STR_FILE_PB"), _handler.GetContacts(0));
                }
                else
                {
                    // A directory with no entries still produces a file, built from an empty list.
                    List<DirectoryEntry> entries = (currentDirectory.DirectoryEntries == null) ? new List<DirectoryEntry>() : new List<DirectoryEntry>(currentDirectory.DirectoryEntries);
                    doc = XmlUtils.CreateContacts(null, currentDirectory.Prompt, entries);
                }
                doc.PreserveWhitespace = true;
                doc.Save(fileDialog.FileName);
            }
        }

        /// <summary>
        /// The ids come from the bound list, which is what the grid shows. Rows that are null are
        /// skipped.
        /// </summary>
        private void CleanContacts(object sender, RoutedEventArgs e)
        {
            if (UMessageBox.show(LangUtils.GetDynamicString("STR_WARN"), LangUtils.GetDynamicString("MSG_CLEAN_WARN"), LangUtils.GetDynamicString("STR_YES"), LangUtils.GetDynamicString("STR_NO"), false))
            {
                List<int> idList = new List<int>();
                foreach (DirectoryEntry contact in _contacts)
                {
                    if (contact != null)
                        idList.Add(contact.Id);
                }

                SylaraIPPhoneDirectory currentDirectory = GetCurrentDirectory();
                // The confirmation is asked before this check, so with no current directory the
                // user confirms and nothing is deleted.
                if (currentDirectory == null) return;
                if (_handler.DeleteContacts(idList)) LogInfoHandler.AddLog("MSG_DEL_ALLCTT", currentDirectory.Prompt);
                // The cached array is emptied whatever DeleteContacts returns, so the header then
                // shows a count of 0.
                currentDirectory.DirectoryEntries = null;
                RefreshContacts(currentDirectory);
            }
        }

        /// <summary>
        /// Removes the selected rows from the bound list while collecting their ids. The cached
        /// array is then rebuilt from what remains.
        /// </summary>
        private void DeleteContacts(object sender, RoutedEventArgs e)
        {
            if (ContactsGrid.SelectedItems.Length == 0) return;
            if (UMessageBox.show(LangUtils.GetDynamicString("STR_WARN"), LangUtils.GetDynamicString("MSG_DEL_WARN"), LangUtils.GetDynamicString("STR_YES"), LangUtils.GetDynamicString("STR_NO"), false))
            {
                List<int> idList = new List<int>();
                foreach (DirectoryEntry contact in ContactsGrid.SelectedItems)
                {
                    if (contact != null)
                    {
                        idList.Add(contact.Id);
                        _contacts.Remove(contact);
                    }
                }
                // The log entry records how many ids were sent for deletion, not their names.
                if (_handler.DeleteContacts(idList)) LogInfoHandler.AddLog("MSG_DEL_CTT", idList.Count.ToString());

                SylaraIPPhoneDirectory currentDirectory = GetCurrentDirectory();
                // The list no longer holds the deleted rows, so copying it gives the directory its
                // reduced entry set.
                currentDirectory.DirectoryEntries = _contacts.ToArray();

                //刷新TreeItem
                RefreshContacts(currentDirectory);
            }
        }

        /// <summary>
        /// 联系人组迁移
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveContacts(object sender, RoutedEventArgs e)
        {
            // The target directory comes from the combo box item's Tag. InitDirCBox fills those
            // Tags and leaves the current directory out.
            ComboBoxItem item = DirCBox.SelectedItem as ComboBoxItem;
            if (item == null || _contacts == null) return;

            SylaraIPPhoneDirectory directory = item.Tag as SylaraIPPhoneDirectory;

            List<DirectoryEntry> contacts = new List<DirectoryEntry>();
            foreach (DirectoryEntry contact in ContactsGrid.SelectedItems)
            {
                // Each selected contact is given the target's Did, and all of them are sent
                // together in one ModifyContacts call.
                contact.Did = directory.Id;
                contacts.Add(contact);
            }

            _handler.ModifyContacts(contacts);

            // Calling RefreshPage with no argument reloads everything and selects the first
            // top-level directory, not the source or the target.
            RefreshPage();
        }

        /// <summary>
        /// Flattens the whole tree into the move-target combo box and skips the selected directory.
        /// For a tree A(B, C), D with B selected, the box lists A, C, D.
        /// </summary>
        private void InitDirCBox(SylaraIPPhoneDirectoryList directorysList)
        {
            List<SylaraIPPhoneDirectory> directorys = new List<SylaraIPPhoneDirectory>();
            SylaraIPPhoneDirectory directory = null;
            TreeViewItem item = dirsTree.SelectedItem as TreeViewItem;
            if (item != null) directory = item.Tag as SylaraIPPhoneDirectory;

            GetDirectorys(directorys, directorysList);

            DirCBox.Items.Clear();
            foreach (SylaraIPPhoneDirectory dir in directorys)
            {
                if (directory != null)
                {
                    if (directory.Id == dir.Id)
                    {
                        continue;
                    }
                }

                ComboBoxItem cmItem = new ComboBoxItem();
                cmItem.Content = dir.Prompt;
                cmItem.Tag = dir;
                DirCBox.Items.Add(cmItem);
            }
        }

        /// <summary>
        /// Walks the tree depth first, adding each parent before its subdirectories.
        /// </summary>
        private void GetDirectorys(List<SylaraIPPhoneDirectory> list, SylaraIPPhoneDirectoryList directorys)
        {
            if (directorys == null) return;
            foreach (SylaraIPPhoneDirectory directory in directorys)
            {
                list.Add(directory);
                if (directory.SubDirectorys != null)
                {
                    GetDirectorys(list, directory.SubDirectorys);
                }
            }
        }

        /// <summary>
        /// Adds one top-level item per top-level directory. DrawTreeItem adds the nested levels.
        /// </summary>
        private void DirectorysRender(SylaraIPPhoneDirectory activeDirectory)
        {
            foreach (SylaraIPPhoneDirectory directory in _directorys)
            {
                DrawTreeItem(dirsTree.Items, directory, activeDirectory);
            }
        }

        /// <summary>
        /// Rewrites the selected item's header as the name, two spaces and the entry count in
        /// brackets. A directory named Sales with 3 entries shows Sales  (3).
        /// </summary>
        private void RefreshCurrentDirectory()
        {
            TreeViewItem item = dirsTree.SelectedItem as TreeViewItem;
            if (item != null)
            {
                SylaraIPPhoneDirectory directory = item.Tag as SylaraIPPhoneDirectory;
                item.Header = directory.Prompt + "  (" + ((directory.DirectoryEntries == null) ? 0 : directory.DirectoryEntries.Length) + ")";
            }
        }

        /// <summary>
        /// Builds the item for one directory and then, recursively, its children. The active
        /// directory's item is selected, and every directory that contains it somewhere below is
        /// expanded so it can be seen. Handlers are bound before the item is added to its parent.
        /// </summary>
        public void DrawTreeItem(ItemCollection parent, SylaraIPPhoneDirectory directory, SylaraIPPhoneDirectory activeDirectory)
        {
            TreeViewItem childItem = new TreeViewItem();
            childItem.Header = directory.Prompt + "  (" + ((directory.DirectoryEntries == null) ? 0 : directory.DirectoryEntries.Length) + ")";
            childItem.Tag = directory;

            if (activeDirectory != null)
            {
                if (directory.Id == activeDirectory.Id) childItem.IsSelected = true;
                else if (ContainDirectory(directory, activeDirectory)) childItem.IsExpanded = true;
            }

            if (directory.SubDirectorys != null && directory.SubDirectorys.Count > 0)
            {
                foreach (SylaraIPPhoneDirectory sub in directory.SubDirectorys)
                {
                    DrawTreeItem(childItem.Items, sub, activeDirectory);
                }
            }

            TreeViewItemBind(childItem);

            parent.Add(childItem);
        }

        /// <summary>
        /// Searches every level below the directory, depth first, for the active directory's Id.
        /// The directory itself is not compared.
        /// </summary>
        private bool ContainDirectory(SylaraIPPhoneDirectory directory, SylaraIPPhoneDirectory activeDirectory)
        {
            if (directory.SubDirectorys == null || directory.SubDirectorys.Count == 0) return false;
            else
            {
                foreach (SylaraIPPhoneDirectory sub in directory.SubDirectorys)
                {
                    if (sub.Id == activeDirectory.Id) return true;

                    if (sub.SubDirectorys != null && sub.SubDirectorys.Count > 0)
                    {
                        bool result = ContainDirectory(sub, activeDirectory);
                        if (result) return result;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Returns true if the directory or any directory below it holds entries. DelDirectory uses
        /// this to decide whether to ask before deleting.
        /// </summary>
        private bool ContainContacts(SylaraIPPhoneDirectory directory)
        {
            if (directory.DirectoryEntries != null && directory.DirectoryEntries.Length != 0) return true;
            else
            {
                if (directory.SubDirectorys != null && directory.SubDirectorys.Count > 0)
                {
                    foreach (SylaraIPPhoneDirectory sub in directory.SubDirectorys)
                    {
                        bool result = ContainContacts(sub);
                        if (result) return result;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Adds a placeholder item that holds a text box and an OK button. Committing through
        /// either one hands the typed name to AddDirectory, which turns the placeholder into a real
        /// item or removes it.
        /// </summary>
        private void CreateNewTreeViewItem(ItemCollection parent, SylaraIPPhoneDirectory parentDirectory)
        {
            TreeViewItem newItem = new TreeViewItem();
            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;

            TextBox txtBox = new TextBox();
            string defStr = LangUtils.GetDynamicString("STR_DIR_NEW");
            txtBox.Text = defStr;
            txtBox.MaxLength = PROMPT_MAX_LEN;
            txtBox.Loaded += new System.Windows.RoutedEventHandler(delegate (object sender, System.Windows.RoutedEventArgs e)
            {
                // Selecting the default text means typing replaces it. The LostFocus handler is
                // attached only once the box has been loaded and focused.
                txtBox.Select(0, defStr.Length);
                txtBox.Focus();
                //保存到TreeItem
                txtBox.LostFocus += new System.Windows.RoutedEventHandler((object o, System.Windows.RoutedEventArgs args) =>
                {
                    AddDirectory(parentDirectory, newItem, parent, defStr, txtBox.Text);
                });
            });

            Button okBtn = new Button();
            okBtn.Content = LangUtils.GetDynamicString("STR_OK");
            okBtn.Click += (object ss, RoutedEventArgs ee) =>
            {
                AddDirectory(parentDirectory, newItem, parent, defStr, txtBox.Text);
            };

            panel.Children.Add(txtBox);
            panel.Children.Add(okBtn);

            newItem.Header = panel;
            parent.Add(newItem);
        }

        /// <summary>
        /// Stores the new directory under the given parent, or at the top level when there is none.
        /// On success it converts the placeholder in place instead of rebuilding the tree.
        /// </summary>
        private void AddDirectory(SylaraIPPhoneDirectory parentDirectory, TreeViewItem newItem, ItemCollection parent, string defStr, string newPrompt)
        {
            string prompt = newPrompt.Trim();
            SylaraIPPhoneDirectoryList list = new SylaraIPPhoneDirectoryList();

            SylaraIPPhoneDirectory directory = new SylaraIPPhoneDirectory();
            // The trimmed text only decides whether the name is blank. A blank name becomes the
            // default, and a non-blank name is stored as typed.
            directory.Prompt = (prompt.Length > 0) ? newPrompt : defStr;
            // Pid 0 marks a top-level directory.
            directory.Pid = parentDirectory != null ? parentDirectory.Id : 0;
            list.Add(directory);

            if (_handler.AddDirectorys(list))
            {
                // The item is tagged with the object the store reports as last added, not the
                // local object built above.
                directory = _handler.GetLastDirectory();
                newItem.Header = directory.Prompt + "  (0)";
                newItem.Tag = directory;
                TreeViewItemBind(newItem);

                LogInfoHandler.AddLog("MSG_ADD_TREEITEM", directory.Prompt);

                //刷新下拉框
                InitDirCBox(_handler.GetDirectorys());
            }
            else
            {
                // A rejected add is reported as a duplicate name, and the placeholder is taken out
                // of the tree.
                UMessageBox.show(LangUtils.GetDynamicString("MSG_SAME_DIR"));
                parent.Remove(newItem);
            }
        }

        //删除目录
        private void DelDirectory(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = dirsTree.SelectedItem as TreeViewItem;
            if (item != null)
            {
                SylaraIPPhoneDirectory directory = item.Tag as SylaraIPPhoneDirectory;

                if (ContainContacts(directory))
                {
                    if (UMessageBox.show(LangUtils.GetDynamicString("STR_WARN"), LangUtils.GetDynamicString("MSG_CONTAIN_CTT"), LangUtils.GetDynamicString("STR_YES"), LangUtils.GetDynamicString("STR_NO"), false))
                    {
                        //删除目录
                        List<int> directorys = new List<int> { directory.Id };
                        _handler.DeleteDirectorys(directorys);

                        // After deleting, the parent directory becomes the active one so it stays
                        // selected after the rebuild. Deleting a top-level directory selects the
                        // first one instead.
                        TreeViewItem parent = item.Parent as TreeViewItem;
                        if (parent != null)
                        {
                            parent.Items.Remove(item);
                            RefreshPage(parent.Tag as SylaraIPPhoneDirectory);
                        }
                        else
                        {
                            RefreshPage();
                        }

                        LogInfoHandler.AddLog("MSG_DEL_TREEITEM", directory.Prompt);
                    }
                }
                else
                {
                    //删除目录
                    List<int> directorys = new List<int> { directory.Id };
                    _handler.DeleteDirectorys(directorys);

                    TreeViewItem parent = item.Parent as TreeViewItem;
                    if (parent != null)
                    {
                        parent.Items.Remove(item);
                        RefreshPage(parent.Tag as SylaraIPPhoneDirectory);
                    }
                    else
                    {
                        RefreshPage();
                    }

                    LogInfoHandler.AddLog("MSG_DEL_TREEITEM", directory.Prompt);
                }
            }
        }

        /// <summary>
        /// A MenuItem sender carries a bool Tag that is true when the menu was opened on the tree
        /// background. Other senders, and the case where nothing is selected, add the directory at
        /// the top level or under the selected item.
        /// </summary>
        private void AddDirectory(object sender, RoutedEventArgs e)
        {
            bool isRoot = false;
            if (sender.GetType() == typeof(MenuItem))
            {
                MenuItem menuItem = sender as MenuItem;
                isRoot = (bool)menuItem.Tag;
            }
            TreeViewItem item = dirsTree.SelectedItem as TreeViewItem;
            if (isRoot || item == null)
            {
                CreateNewTreeViewItem(dirsTree.Items, null);
            }
            else
            {
                SylaraIPPhoneDirectory parentDirectory = item.Tag as SylaraIPPhoneDirectory;
                // The parent is expanded so the new placeholder child can be seen and edited.
                item.IsExpanded = true;
                CreateNewTreeViewItem(item.Items, parentDirectory);
            }
        }

        /// <summary>
        /// Replaces the selected item's header with an edit panel. The item and its Tag stay the
        /// same, so nothing else in the tree changes.
        /// </summary>
        private void ModifyDirectory(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = dirsTree.SelectedItem as TreeViewItem;
            if (item != null)
            {
                SylaraIPPhoneDirectory directory = item.Tag as SylaraIPPhoneDirectory;
                StackPanel panel = new StackPanel();
                panel.Orientation = Orientation.Horizontal;

                TextBox txtBox = new TextBox();
                string oldPrompt = directory.Prompt;
                txtBox.Text = oldPrompt;
                txtBox.MaxLength = PROMPT_MAX_LEN;
                txtBox.Loaded += new System.Windows.RoutedEventHandler(delegate (object o, System.Windows.RoutedEventArgs args)
                {
                    txtBox.Select(0, oldPrompt.Length);
                    txtBox.Focus();
                    //保存到TreeItem
                    txtBox.LostFocus += new System.Windows.RoutedEventHandler((object obj, RoutedEventArgs ea) =>
                    {
                        ModifyDirectory(directory, item, oldPrompt, txtBox.Text);
                    });
                });

                Button okBtn = new Button();
                okBtn.Content = LangUtils.GetDynamicString("STR_OK");
                okBtn.Click += (object ss, RoutedEventArgs ee) =>
                {
                    ModifyDirectory(directory, item, oldPrompt, txtBox.Text);
                };

                panel.Children.Add(txtBox);
                panel.Children.Add(okBtn);

                item.Header = panel;
            }
        }

        /// <summary>
        /// Saves a non-blank name, trimmed. If the store rejects it, the old name is restored on
        /// both the object and the header. A blank entry just puts the old header back.
        /// </summary>
        private void ModifyDirectory(SylaraIPPhoneDirectory directory, TreeViewItem item, string oldPrompt, string newPrompt)
        {
            string target = newPrompt.Trim();
            if (target.Length > 0)
            {
                SylaraIPPhoneDirectoryList list = new SylaraIPPhoneDirectoryList();
                directory.Prompt = newPrompt.Trim();
                list.Add(directory);
                if (_handler.ModifyDirectorys(list))
                {
                    // The header shows the text as typed, while the stored name is the trimmed
                    // text.
                    item.Header = newPrompt + "  (" + ((directory.DirectoryEntries == null) ? 0 : directory.DirectoryEntries.Length) + ")";
                }
                else
                {
                    directory.Prompt = oldPrompt;
                    item.Header = oldPrompt + "  (" + ((directory.DirectoryEntries == null) ? 0 : directory.DirectoryEntries.Length) + ")";
                }
            }
            else
            {
                item.Header = oldPrompt + "  (" + ((directory.DirectoryEntries == null) ? 0 : directory.DirectoryEntries.Length) + ")";
            }

            // Logs only when the stored name actually changed, so a rejected or blank rename
            // leaves no entry.
            if (oldPrompt != directory.Prompt) LogInfoHandler.AddLog("MSG_MODIFY_TREEITEM", oldPrompt + "," + target);
            //刷新下拉框
            InitDirCBox(_handler.GetDirectorys());
        }

        /// <summary>
        /// Export runs only after the server URL window raises SetSrvUrlEvent. The root flag and
        /// the selection only choose the suggested file name; the file always holds the full tree
        /// read through a new handler.
        /// </summary>
        private void ExportDir(object sender, RoutedEventArgs e)
        {
            SettingSrvUrl windowSrvUrl = new SettingSrvUrl();
            windowSrvUrl.Show();
            windowSrvUrl.SetSrvUrlEvent += new SettingSrvUrl.SetSrvUrlHandler((string url) =>
            {
                bool isRoot = false;
                if (sender.GetType() == typeof(MenuItem))
                {
                    MenuItem menuItem = sender as MenuItem;
                    isRoot = (bool)menuItem.Tag;
                }

                string prompt = null;
                SylaraIPPhoneDirectory currentDirectory = null;
                TreeViewItem item = dirsTree.SelectedItem as TreeViewItem;
                if (isRoot || _inRoot || item == null)
                {
                    prompt = LangUtils.GetDynamicString("STR_ROOT");
                }
                else
                {
                    currentDirectory = item.Tag as SylaraIPPhoneDirectory;
                    prompt = currentDirectory.Prompt;
                }
                SaveFileDialog fileDialog = new SaveFileDialog();
                fileDialog.Filter = LangUtils.GetDynamicString("STR_DIR") + "|*.xml";
                fileDialog.FileName = prompt + "_" + LangUtils.GetDynamicString("STR_DIR") + ".xml";
                fileDialog.AddExtension = true;

                if (fileDialog.ShowDialog() == true)
                {
                    System.Xml.XmlDocument doc = null;
                    PhonebookHandler handler = new PhonebookHandler();
                    SylaraIPPhoneDirectoryList list = handler.GetDirectorys(true);
                    doc = XmlUtils.CreateAllDirectory(list);
                    doc.Save(fileDialog.FileName);
                }
            });
        }

        /// <summary>
        /// Importing is allowed only while the tree is empty. After the import, OnLoaded recreates
        /// the handler and the list and rebuilds the page.
        /// </summary>
        private void ImportDir(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            string tip = LangUtils.GetDynamicString("STR_FILE_PB");
            fileDialog.Filter = tip + "|*.xml";
            if (fileDialog.ShowDialog() == true)
            {
                string fileName = fileDialog.FileName;
                try
                {
                    if (dirsTree.Items.Count != 0)
                    {
                        UMessageBox.show(LangUtils.GetDynamicString("MSG_ROOTDIR_CTT"));
                        return;
                    }

                    //读取目录文件
                    SylaraIPPhoneDirectoryList directoryList = null;
                    XmlUtils xmlSub = new XmlUtils(fileName);
                    directoryList = xmlSub.GetContacts(true);
                    if (directoryList == null || directoryList.Count == 0) return;

                    PhonebookHandler handler = new PhonebookHandler();
                    handler.AddAllDirectorys(directoryList);
                    OnLoaded(null, null);
                }
                catch (Exception ex)
                {
                    UMessageBox.show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Every tree item, whether built in DrawTreeItem or created in AddDirectory, gets the same
        /// menu, selection and tooltip handlers.
        /// </summary>
        private void TreeViewItemBind(TreeViewItem item)
        {
            item.MouseRightButtonDown += new System.Windows.Input.MouseButtonEventHandler(TreeViewItemMouseDown);
            item.Selected += new RoutedEventHandler(TreeViewItemSelected);

            item.MouseEnter += new MouseEventHandler(EnterTreeViewItem);
            item.MouseLeave += new MouseEventHandler(LeaveTreeViewItem);
        }

        /// <summary>
        /// Builds a new context menu on every right click. The tree background gets Add and Export;
        /// an item also gets Delete and Edit.
        /// </summary>
        private void TreeViewItemMouseDown(object sender, RoutedEventArgs e)
        {
            //获取触发事件的控件类型
            bool mouseDownInRoot = false;
            if (sender.GetType() == typeof(TreeView))
            {
                mouseDownInRoot = true;
            }
            else if (sender.GetType() == typeof(TreeViewItem))
            {
                TreeViewItem item = sender as TreeViewItem;
                if (item != null)
                {
                    item.Focus();
                    // Marking the event handled stops it from bubbling to parent items and to the
                    // tree, whose handlers would otherwise replace this menu.
                    e.Handled = true;
                }
            }

            //右键菜单
            ContextMenu menu = new ContextMenu();
            string[] menus = null;
            if (mouseDownInRoot)
            {
                menus = new string[] { LangUtils.GetDynamicString("STR_ADD"), LangUtils.GetDynamicString("STR_EXPORT") };
            }
            else
            {
                menus = new string[] { LangUtils.GetDynamicString("STR_ADD"), LangUtils.GetDynamicString("STR_DEL"), LangUtils.GetDynamicString("STR_EDIT"), LangUtils.GetDynamicString("STR_EXPORT") };
            }

            foreach (string menuStr in menus)
            {
                MenuItem item = new MenuItem();
                item.Header = menuStr;
                // The Tag carries the root flag, so AddDirectory and ExportDir can read it from
                // the sender.
                item.Tag = mouseDownInRoot;
                item.Click += new RoutedEventHandler((object o, RoutedEventArgs args) =>
                {
                    MenuItem it = args.OriginalSource as MenuItem;
                    // The clicked choice is found by comparing its header with the localized
                    // strings, so the headers and these comparisons must use the same keys.
                    if (it.Header.Equals(LangUtils.GetDynamicString("STR_ADD")))
                        AddDirectory(o, null);
                    else if (it.Header.Equals(LangUtils.GetDynamicString("STR_DEL")))
                        DelDirectory(o, null);
                    else if (it.Header.Equals(LangUtils.GetDynamicString("STR_EDIT")))
                        ModifyDirectory(o, null);
                    else if (it.Header.Equals(LangUtils.GetDynamicString("STR_EXPORT")))
                        ExportDir(o, null);
                });
                menu.Items.Add(item);
            }
            dirsTree.ContextMenu = menu;
        }

        /// <summary>
        /// Selected is a routed event that bubbles, so it is marked handled to keep ancestor items
        /// from reacting too. Then the grid shows the new directory's contacts and the move targets
        /// are rebuilt without it.
        /// </summary>
        private void TreeViewItemSelected(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = sender as TreeViewItem;
            if (item != null)
            {
                item.Focus();
                e.Handled = true;
            }
            _inRoot = false;
            ContactsRender();
            InitDirCBox(_handler.GetDirectorys());
        }

        private void EnterTreeViewItem(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = sender as TreeViewItem;
            if (item != null)
            {
                SylaraIPPhoneDirectory directory = item.Tag as SylaraIPPhoneDirectory;
                // A tooltip is set only when the directory has a non-empty Title or CreateTime.
                // Leaving the item clears it again.
                if (directory != null && ((directory.Title != null && directory.Title.Length > 0) || (directory.CreateTime != null && directory.CreateTime.Length > 0)))
                {
                    ToolTip newTip = new ToolTip();
                    newTip.Content = directory.Title + "   " + directory.CreateTime;
                    item.ToolTip = newTip;
                }
            }
        }

        private void LeaveTreeViewItem(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = sender as TreeViewItem;
            if (item != null)
            {
                item.ToolTip = null;
            }
        }

        /// <summary>
        /// A new row is kept only if it has both a name and a number and AddContact does not reject
        /// it as a duplicate. Otherwise the grid drops it.
        /// </summary>
        private void CommittingNewRow(object sender, DataGridEndingNewRowEventArgs e)
        {
            DirectoryEntry entry = e.NewRow.DataItem as DirectoryEntry;
            if (entry.Name != null && entry.Telephone != null && entry.Name.Length > 0 && entry.Telephone.Length > 0)
            {
                if (!AddContact(entry))
                    e.Cancel = true;
            }
            else
            {
                e.Cancel = true;
            }
        }

        #region 号码限制

        private void NumCheck(object sender, KeyEventArgs e)
        {
            // Key filtering for each selected cell. Name and group cells return at once with no
            // filtering, and a phone cell stops accepting input at 39 characters.
            foreach (DataGridCell cell in ContactsGrid.Selection.SelectedCells)
            {
                string header = cell.Column.GetColumnText();
                if (header.Equals(LangUtils.GetDynamicString("STR_NAME")))
                {
                    return;
                }
                if (header.Equals(LangUtils.GetDynamicString("STR_GRP")))
                {
                    return;
                }
                if (header.Equals(LangUtils.GetDynamicString("STR_PHONE")))
                {
                    DirectoryEntry entity = cell.Row.DataItem as DirectoryEntry;
                    // Backspace and Delete always pass, so the number can be shortened. Once it
                    // reaches 39 characters, every other key is swallowed.
                    if (e.Key == Key.Back || e.Key == Key.Delete) return;
                    if (entity.Telephone != null && entity.Telephone.Length >= 39)
                    {
                        e.Handled = true;
                        return;
                    }
                }
                // Tab is let through so the user can move between cells. Besides Backspace and
                // Delete, only digit keys from either the main row or the keypad reach the number.
                if (e.Key == Key.Tab) return;
                // Columns other than name and group accept only the number keys 0 to 9; every
                // other key is marked handled and dropped.
                if (((e.Key >= Key.NumPad0) && (e.Key <= Key.NumPad9)) || ((e.Key >= Key.D0) && (e.Key <= Key.D9)))
                {
                    e.Handled = false;
                }
                else
                {
                    e.Handled = true;
                }
            }
        }

        #endregion 号码限制

        /// <summary>
        /// Saves an edit only for a row with a nonzero Did and only when
        /// PhoneBookUtils.CompareContact returns true for the snapshot and the edited row.
        /// </summary>
        private void OnCommittedRowEdit(object sender, DataGridCellEventArgs e)
        {
            DirectoryEntry entry = (DirectoryEntry)ContactsGrid.SelectedItem;
            if (entry != null && entry.Did != 0)
            {
                if (PhoneBookUtils.CompareContact(_oldContact, entry)) ContactChange(entry);
            }
        }

        private void OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            DirectoryEntry contact = (DirectoryEntry)ContactsGrid.SelectedItem;
            // A clone is taken because the grid edits the shared object itself; without a copy the
            // old values would be lost.
            if (contact != null) _oldContact = contact.Clone();
        }
    }
}
