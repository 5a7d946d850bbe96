/*
 * Static helpers for WinForms controls and identifiers: a GUID string, turning on the protected
 * DoubleBuffered property by reflection, and reading or writing a CheckedListBox's check states.
 * Check states come back either as a list of the checked items or packed into the bits of a long.
 * GetChecked and SetChecked use the same bit order, so a value read by one restores the same
 * checks through the other on a list of the same length.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Utilities
{
    /// <summary>
    /// 汎用クラスです。
    /// </summary>
    public class General
    {
        #region フィールド
        /// <summary>
        /// 真を表す定数です。
        /// </summary>
        public const long TrueValue = long.MaxValue;

        /// <summary>
        /// 偽を表す定数です。
        /// </summary>
        public const long FalseValue = 0L;
        #endregion

        #region メソッド
        /// <summary>
        /// GUIDを取得します。
        /// </summary>
        /// <returns></returns>
        public static string GetGuid()
        {
            // The "N" format gives 32 hex digits with no hyphens or braces.
            return System.Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// 二重描画属性を設定します。
        /// </summary>
        /// <param name="dataGridView"></param>
        public static void SetDoubleBuffered(DataGridView dataGridView)
        {
            // DoubleBuffered is protected, so it is set through reflection with NonPublic binding;
            // the Control overload below looks the property up on the runtime type of the control
            // instead.
            typeof(DataGridView).GetProperty
                ("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(dataGridView, true, null);
        }

        /// <summary>
        /// 二重描画属性を設定します。
        /// </summary>
        /// <param name="ctrl"></param>
        public static void SetDoubleBuffered(Control ctrl)
        {
            ctrl.GetType().GetProperty
                ("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ctrl, true, null);
        }

        /// <summary>
        /// チェックされたオブジェクトリストを取得します。
        /// </summary>
        /// <param name="checkedListBox">対象のチェックリストボックス</param>
        /// <returns>チェックされたオブジェクトリスト</returns>
        public static List<object> GetCheckedObjs(CheckedListBox checkedListBox)
        {
            List<object> list = new List<object>();
            // Items keep their list order, and a checked null entry is skipped rather than added.
            for (int i = 0; i < checkedListBox.Items.Count; i++)
            {
                if (checkedListBox.GetItemChecked(i))
                {
                    object obj = checkedListBox.Items[i];
                    if (obj != null)
                    {
                        list.Add(obj);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// チェックされたトグルをビットで取得します。
        /// </summary>
        /// <param name="checkedListBox"></param>
        /// <returns></returns>
        public static long GetChecked(CheckedListBox checkedListBox)
        {
            long value = 0;
            for (int i = 0; i < checkedListBox.Items.Count; i++)
            {
                bool bChecked = checkedListBox.GetItemChecked(i);
                // Each item shifts the earlier bits left, so the first item ends up as the highest
                // bit: checked, unchecked, checked gives binary 101, which is 5.
                value = (value << 1) | (bChecked ? 1 : 0);
            }
            return value;
        }

        /// <summary>
        /// チェックされたトグルをビットで設定します。
        /// </summary>
        /// <param name="checkedListBox"></param>
        /// <param name="value"></param>
        public static void SetChecked(CheckedListBox checkedListBox, long value)
        {
            // Walks from the last item so the lowest bit goes to it, mirroring GetChecked; 5 on
            // three items checks the first and third and unchecks the second.
            for (int i = checkedListBox.Items.Count - 1; i >= 0; i--)
            {
                bool bChecked = (value & 1) != 0;
                checkedListBox.SetItemChecked(i, bChecked);
                value >>= 1;
            }
        }
        #endregion
    }
}
