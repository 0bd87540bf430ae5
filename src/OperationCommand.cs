/*
 * Two small holders. OperationCommand pairs a numeric command kind with an optional payload and is
 * queued by the socket receiver. EndingBox carries a success flag and an optional message.
 */
using System;

namespace _pelroNix
{
    public class OperationCommand
    {
        public static OperationCommand init(int index, object job = null)
        {
            // Shorthand for an object initializer; Job defaults to null.
            return new OperationCommand(){ Index = index,Job = job };
        }
        /// <summary>
        /// 命令种类
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// 命令对象
        /// </summary>
        public object Job { get; set; }
    }
    public class EndingBox
    {
        /// <summary>
        /// 保存是否成功标志
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        /// 保存结果的内容
        /// </summary>
        public string Msg { get; set; }
        /// <summary>
        /// 成功
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static EndingBox OK(object msg = null)
        {
            EndingBox endingBox = new EndingBox();
            endingBox.Success = true;
            // A null msg leaves Msg null; anything else is stored through ToString.
            if (msg != null)
            {
                endingBox.Msg = msg.ToString();
            }
            return endingBox;
        }
        /// <summary>
        /// 不成功
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static EndingBox Fail(object msg = null)
        {
            EndingBox endingBox = new EndingBox();
            // Same as OK except for the flag, so Msg follows the same null rule.
            endingBox.Success = false;
            if (msg != null)
            {
                endingBox.Msg = msg.ToString();
            }
            return endingBox;
        }
    }
}
