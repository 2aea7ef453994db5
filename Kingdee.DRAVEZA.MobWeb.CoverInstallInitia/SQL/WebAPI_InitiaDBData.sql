-- 移动应用 Web API 数据库初始化（覆盖安装可重复执行）
-- 账套与 OpenID 的绑定关系
IF NOT EXISTS (SELECT name FROM sysobjects WHERE name = 't_op_OpenUser' AND xtype = 'U')
CREATE TABLE t_op_OpenUser (
    FID int IDENTITY(1,1) NOT NULL,
    FOpenID nvarchar(255) NOT NULL,
    FAcctID int NOT NULL,
    FUserID int NOT NULL,
    FUserName nvarchar(255) NULL,
    FIsDefault int NOT NULL DEFAULT 0
)
GO
